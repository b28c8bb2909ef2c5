// The game's car/physics model as shipped or modded. Rooms carry the creator's model name (room variable "j") and
// only players with the same model may join. This build has no mod loading: the model is the shipped one, whose
// name is empty, and it is valid.
public static class ModelValidator
{
    public static string modelName
    {
        get { return string.Empty; }
    }

    public static bool isValid
    {
        get { return true; }
    }
}
