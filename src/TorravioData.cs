/*
 * All saved state lives in one GameData object, loaded on first access, so User and Worlds work
 * without a prior Load. Save writes the whole object as a single JSON string under one PlayerPrefs
 * key. The serializer reads and writes fields, as Unity does, instead of properties.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

/// <summary>
/// The saved game: the user and the worlds, kept in PlayerPrefs as JSON.
/// </summary>
public static class TorravioData
{
    [Serializable]
    public class GameData
    {
        public UserData user = new UserData();
        /// <summary>
        /// The array's length is the WORLDS constant, but a loaded save replaces it with the saved
        /// array.
        /// </summary>
        public WorldData[] worlds = new WorldData[WorldData.WORLDS];
        public int lastPlayedWorld = -1;
        public bool hasPlayedWorld;
    }

    const string KEY = "TorravioData";

    static GameData data;

    // fields as Unity serializes them: public or [SerializeField], not [NonSerialized]
    static readonly JsonSerializerOptions options = new JsonSerializerOptions
    { TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UseSerializedFields } } };

    public static UserData User
    { get { return GetGameData().user; } }

    public static WorldData[] Worlds
    { get { return GetGameData().worlds; } }

    public static GameData GetGameData ()
    {
        if (data == null) { Load(); }
        return data;
    }

    public static WorldData GetWorldData (int index)
    { return Worlds[index]; }

    public static void Load ()
    {
        string json = PlayerPrefs.GetString(KEY, string.Empty);
        if (!string.IsNullOrEmpty(json))
        {
            data = JsonSerializer.Deserialize<GameData>(json, options);
            return;
        }

        data = new GameData();
        // A new game unlocks only world 0; every later world starts locked.
        for (int i = 0; i < data.worlds.Length; i++) { data.worlds[i] = new WorldData { locked = i > 0 }; }
    }

    public static void Save ()
    {
        PlayerPrefs.SetString(KEY, JsonSerializer.Serialize(GetGameData(), options));
        PlayerPrefs.Save();
    }

    public static void UnlockAllWorlds ()
    {
        // The change stays in memory until Save.
        foreach (WorldData world in Worlds) { world.locked = false; }
    }

    static void UseSerializedFields (JsonTypeInfo info)
    {
        if (info.Kind != JsonTypeInfoKind.Object) { return; }

        // Dropping the default property list leaves only fields. Each JSON name is the field name,
        // so renaming a field loses its stored value on the next load.
        info.Properties.Clear();
        foreach (FieldInfo field in info.Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            // Public fields are kept unless marked NonSerialized; non-public ones are kept only
            // with SerializeField.
            if (field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField)))) { continue; }

            JsonPropertyInfo property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
            // Values are read and written by reflection on the instance.
            property.Get = field.GetValue;
            property.Set = field.SetValue;
            info.Properties.Add(property);
        }
    }
}
