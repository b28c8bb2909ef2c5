using System;
using UnityEngine;

// A paint colour the player saved to a favourite slot (GlobalModel.favoriteColors).
public class CarColorFavorite
{
    public Color colorMain;
    public Color colorSpecular;
    public Color colorDuo;
    public Guid guid;
    public int favoriteColorsIndex;

    private CarColorFavorite()
    {
    }

    public CarColorFavorite(Color main, Color specular, Color duo)
    {
        colorMain = main;
        colorSpecular = specular;
        colorDuo = duo;
        guid = Guid.NewGuid();
    }

    public string strGuid
    {
        get { return guid.ToString(); }
    }
}
