using System;

/// <summary>
/// An amount of each item and of the pirate's needs: a cost, a gain or a stage's gain.
/// </summary>
[Serializable]
public struct Resource
{
    public int Fish;
    public int Orange;
    public int Wood;
    public int Hunger;
    public int Hp;
}
