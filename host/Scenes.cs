using System;
using System.Linq;
using UnityEngine;

namespace RunMoRun
{
    /// <summary>
    /// The scenes the game loads: the Barbershop, one world scene per WorldDefinition,
    /// and any MonoBehaviour's type name as a scene holding just that component (the SDK check scenes, ParseHeatMap).
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            Host.DefineLayer(8, "Terrain");
            Host.DefineLayer(9, "Hazard");
            Host.DefineLayer(10, "Bro");
            Host.DefineLayer(11, "Player");
            Host.DefineLayer(12, "Collectable");
            Host.DefineLayer(13, "Zone");

            Host.RegisterScene("Barbershop", BarbershopScene.Build);

            foreach (WorldDefinition world in Resources.LoadAll<WorldDefinition>("World Definitions"))
            {
                WorldDefinition definition = world;
                Host.RegisterScene(definition.name, () => WorldScene.Build(definition));
            }

            foreach (Type type in typeof(Player).Assembly.GetTypes().Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType))
            {
                if (!Host.HasScene(type.Name))
                {
                    Type component = type;
                    Host.RegisterScene(type.Name, () => BuildOne(component));
                }
            }
        }

        /// <summary>
        /// A scene of one object holding that component; a world it asks for is the first world.
        /// </summary>
        private static void BuildOne(Type type)
        {
            var camera = SceneKit.Add<Camera>("Main Camera", null);
            camera.tag = "MainCamera";
            Component component = new GameObject(type.Name).AddComponent(type);
            if (component is SocialScoringTests scoring) { scoring.leaderboardID = SocialNetworkUtil.LEADERBOARD_ID; }
            foreach (var field in component.GetType().GetFields().Where(f => f.FieldType == typeof(WorldDefinition)))
            {
                field.SetValue(component, Resources.LoadAll<WorldDefinition>("World Definitions").OrderBy(w => w.index).First());
            }
        }
    }
}
