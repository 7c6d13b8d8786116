using System;

/// <summary>
/// The partner ISP whose traffic is free for a title: name, icon address and rate text.
/// </summary>
[Serializable]
public class ISPInfo
{
    public string FaName;
    public string image;
    public string rate;
}
