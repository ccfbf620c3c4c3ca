namespace RunMoRun { public static class WorldScene { public static void Build(WorldDefinition definition) { } } }
