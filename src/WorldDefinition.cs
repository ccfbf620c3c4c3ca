/*
 * A ScriptableObject asset describing one world: its text, audio names, colours, neighbouring
 * worlds and UI messages. Its helpers look up a message by name, read the difficulty from the
 * saved data for this world's index, and work out the cost of the next world and how much of that
 * the player still needs.
 */
using System;
using UnityEngine;
using Malee.Linq;
using Malee.Game.Data;

[CreateAssetMenu]
public class WorldDefinition : ScriptableObject
{
    public int index;
    public string displayName;
    public string tagLine;
    public string shareImage;
    public int cost;
    public string musicIntro;
    public string musicLoop;
    public string successSound;
    public string failSound;
    public WorldDefinition prevWorld;
    public WorldDefinition nextWorld;
    public UIMessage[] messages;
    public Color uiColor = Color.white;
    public Color secondaryUIColor = Color.white;
    public Color overlayUIColor = Color.white;
    public Color backgroundColor = Color.white;

    public UIMessage GetMessageByName(string name)
    {
        return messages.Single(item => item.name == name);
    }

    public Difficulty GetDifficulty()
    {
        var data = TorravioData.GetWorldData(index);
        return data.GetDifficulty();
    }

    public int GetNextWorldCost()
    {
        // With no next world the cost is double this world's cost, so cost 50 gives 100.
        return nextWorld ? nextWorld.cost : cost * 2;
    }

    public int RemainingCostForNextWorld()
    {
        // The result is clamped at zero: a cost of 100 with 130 saved gives 0.
        return Mathf.Max(0, GetNextWorldCost() - TorravioData.User.goldenMos.Saved);
    }

}
