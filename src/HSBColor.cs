using UnityEngine;

// A colour as hue, saturation, brightness and alpha, each 0..1 (hue 1 = 360 degrees).
public struct HSBColor
{
    public float h;
    public float s;
    public float b;
    public float a;

    public HSBColor(float h, float s, float b, float a = 1f)
    {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = a;
    }

    public HSBColor(Color color)
    {
        this = FromColor(color);
    }

    public static HSBColor FromColor(Color color)
    {
        var result = new HSBColor(0f, 0f, 0f, color.a);
        float r = color.r;
        float g = color.g;
        float bl = color.b;
        float max = Mathf.Max(r, Mathf.Max(g, bl));
        if (max <= 0f)
        {
            return result;
        }
        float min = Mathf.Min(r, Mathf.Min(g, bl));
        float dif = max - min;
        if (max > min)
        {
            float hue;
            if (g == max)
            {
                hue = (bl - r) / dif * 60f + 120f;
            }
            else if (bl == max)
            {
                hue = (r - g) / dif * 60f + 240f;
            }
            else if (bl > g)
            {
                hue = (g - bl) / dif * 60f + 360f;
            }
            else
            {
                hue = (g - bl) / dif * 60f;
            }
            if (hue < 0f)
            {
                hue += 360f;
            }
            result.h = hue / 360f;
        }
        result.s = dif / max;
        result.b = max;
        return result;
    }

    public static Color ToColor(HSBColor hsb)
    {
        float value = Mathf.Clamp01(hsb.b);
        float r = value;
        float g = value;
        float bl = value;
        if (hsb.s != 0f)
        {
            float max = value;
            float dif = value * Mathf.Clamp01(hsb.s);
            float min = value - dif;
            float hue = Mathf.Repeat(hsb.h, 1f) * 360f;
            if (hue < 60f)
            {
                r = max; g = hue * dif / 60f + min; bl = min;
            }
            else if (hue < 120f)
            {
                r = -(hue - 120f) * dif / 60f + min; g = max; bl = min;
            }
            else if (hue < 180f)
            {
                r = min; g = max; bl = (hue - 120f) * dif / 60f + min;
            }
            else if (hue < 240f)
            {
                r = min; g = -(hue - 240f) * dif / 60f + min; bl = max;
            }
            else if (hue < 300f)
            {
                r = (hue - 240f) * dif / 60f + min; g = min; bl = max;
            }
            else
            {
                r = max; g = min; bl = -(hue - 360f) * dif / 60f + min;
            }
        }
        return new Color(Mathf.Clamp01(r), Mathf.Clamp01(g), Mathf.Clamp01(bl), Mathf.Clamp01(hsb.a));
    }

    public Color ToColor()
    {
        return ToColor(this);
    }

    public override string ToString()
    {
        return "H:" + h + " S:" + s + " B:" + b + " A:" + a;
    }
}
