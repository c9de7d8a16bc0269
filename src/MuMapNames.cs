/*
 * Turns a numeric map id into a display name. An exact entry in the fixed table wins first. Ids
 * without one fall through a chain of numbered ranges that build event-instance names. Anything
 * left over yields null, so callers must handle a missing name.
 */
using System.Collections.Generic;

namespace CalvoTia;

/// <summary>
/// MU Online map ids to display names.
/// </summary>
internal static class MuMapNames
{
    /// <summary>
    /// Get checks this table before any range, though no id listed here falls inside a range.
    /// Several ids share one name: 9, 32 and 102 are all "Devil Square". Gaps such as 5, 35 or 43
    /// have no entry.
    /// </summary>
    private static readonly Dictionary<int, string> Names = new()
    {
        [0] = "Lorencia",
        [1] = "Dungeon",
        [2] = "Devias",
        [3] = "Noria",
        [4] = "Lost Tower",
        [6] = "Arena",
        [7] = "Atlans",
        [8] = "Tarkan",
        [9] = "Devil Square",
        [10] = "Icarus",
        [30] = "Valley of Loren",
        [31] = "Land of Trials",
        [32] = "Devil Square",
        [33] = "Aida",
        [34] = "Crywolf",
        [36] = "Kalima 7",
        [37] = "Kanturu",
        [38] = "Kanturu 2",
        [39] = "Kanturu 3",
        [40] = "Arena",
        [41] = "Barracks",
        [42] = "Refuge",
        [51] = "Elbeland",
        [52] = "Blood Castle 8",
        [53] = "Chaos Castle 7",
        [56] = "Swamp of Calmness",
        [57] = "Raklion",
        [58] = "Raklion 2",
        [62] = "Santa Town",
        [63] = "Vulcanus",
        [64] = "Duel Arena",
        [77] = "Heart of Love",
        [79] = "Loren Market",
        [80] = "Karutan",
        [81] = "Karutan 2",
        [91] = "Acheron",
        [92] = "Acheron 2",
        [95] = "Debenter",
        [96] = "Debenter 2",
        [97] = "Chaos Castle",
        [98] = "Illusion Temple",
        [99] = "Illusion Temple",
        [100] = "Uruk Mountain",
        [101] = "Uruk Mountain 2",
        [102] = "Devil Square",
        [110] = "Nars",
        [112] = "Ferea",
        [113] = "Nixie Lake",
        [114] = "Instance Zone",
        [115] = "Labyrinth of Dimensions",
        [121] = "Trial Area",
        [122] = "Swamp of Darkness",
        [131] = "Scorched Canyon",
        [132] = "Crimson Icarus",
        [133] = "Arenil Temple",
        [134] = "Ashen Aida",
        [135] = "Old Kethotum",
        [136] = "Blaze Kethotum",
        [137] = "Kanturu Under Area",
        [138] = "Ignis Vulcanus",
        [139] = "Boss Battle Zone",
        [140] = "Blood Tarkan",
        [141] = "Tormenta Island",
        [142] = "Twister Karutan",
        [143] = "Kardamahal Underground Temple",
        [144] = "Swamp of Doom",
        [145] = "Aquila's Temple",
        [146] = "Raklion of Oblivion",
    };

    public static string? Get(int map)
    {
        // An exact table entry ends the lookup before any range check runs.
        if (Names.TryGetValue(map, out var name))
            return name;

        // Event instances occupy numbered ranges.
        if (map is >= 11 and <= 17)  return $"Blood Castle {map - 10}";
        // The subtraction numbers each range from 1. For example, map 18 gives "Chaos Castle 1"
        // and map 23 gives "Chaos Castle 6".
        if (map is >= 18 and <= 23)  return $"Chaos Castle {map - 17}";
        if (map is >= 24 and <= 29)  return $"Kalima {map - 23}";
        if (map is >= 45 and <= 50)  return $"Illusion Temple {map - 44}";
        if (map is >= 65 and <= 68)  return $"Doppelganger {map - 64}";
        if (map is >= 69 and <= 72)  return $"Imperial Guardian {map - 68}";
        // All nine ids from 82 to 90 share the one unnumbered name.
        if (map is >= 82 and <= 90)  return "Doppelganger";
        if (map is >= 116 and <= 120) return $"Deep Dungeon {map - 115}";
        if (map is >= 123 and <= 127) return $"Kubera Mine {map - 122}";
        if (map is >= 128 and <= 130) return $"Atlans Abyss {map - 127}";
        // Ids outside both the table and every range end here, for example 5, 147 or a negative
        // number.
        return null;
    }
}
