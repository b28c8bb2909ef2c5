namespace Customization
{
    // The prefs models import this class with `using static`; the customization types they use
    // (CarColorFavorite, CarPartDatabase) are reachable without it.
    public static class Customization
    {
    }
}
