/*
 * Serializable data classes that match the shape of JSON service responses. Each root class pairs
 * a status string with an output object that holds that service's result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SDOutput
{
    public string ip;
    public List<List<string>> file;
}

[Serializable]
public class SDRoot
{
    public string status;
    public SDOutput output;
}


[Serializable]
public class DescOutput
{
    public string description;
}

[Serializable]
public class DescRoot
{
    public string status;
    public DescOutput output;
}


// Colour Correction
[Serializable]
public class ColourOutput
{
    /// <summary>
    /// The result comes back as one string field, and the background-removal output uses the same
    /// shape.
    /// </summary>
    public string remapped;
}

[Serializable]
public class ColourRoot
{
    public string status;
    public ColourOutput output;
}


// Background removal
[Serializable]
public class BGRemOutput
{
    public string remapped;
}

[Serializable]
public class BGRemRoot
{
    public string status;
    public BGRemOutput output;
}
