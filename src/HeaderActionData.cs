using System;

// One header action of the top panel's switcher (a category tab).
public class HeaderActionData
{
    public string text;
    public Action action;
}
