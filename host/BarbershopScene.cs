namespace RunMoRun { public static class BarbershopScene { public static void Build() { } } }
