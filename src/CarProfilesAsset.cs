using System.Collections.Generic;
using UnityEngine;

// The car setups asset (Resources/CarProfilesAsset): physics descriptions by setup name.
public class CarProfilesAsset : ScriptableObject
{
    public const string ResourceName = "CarProfilesAsset";

    public List<BaseCar.Desc> descs = new List<BaseCar.Desc>();

    public static CarProfilesAsset LoadDB()
    {
        return Resources.Load<CarProfilesAsset>(ResourceName);
    }

    public BaseCar.Desc Find(string name)
    {
        return descs.Find(d => d != null && d.name == name);
    }
}
