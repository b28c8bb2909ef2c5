using System;

public static class MathTools
{
    public enum RoundMode
    {
        // halves go away from zero
        HalfUp,
        // halves go towards zero
        HalfDown
    }

    public static int Round(float value)
    {
        return (int)Round(value, 1f, RoundMode.HalfUp);
    }

    // Rounds to a multiple of step.
    public static float Round(float value, float step, RoundMode mode)
    {
        if (step <= 0f)
            return value;

        double steps = value / (double)step;
        double rounded = mode == RoundMode.HalfUp
            ? Math.Round(steps, MidpointRounding.AwayFromZero)
            : Math.Sign(steps) * Math.Ceiling(Math.Abs(steps) - 0.5);
        return (float)(rounded * step);
    }
}
