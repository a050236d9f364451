/*
 * Describes a match by its variant and win-score level and packs both into MatchTypeMask, which is
 * serialized as "mask". The Variant and WinScoreLevel setters recompute the mask. Loading from a
 * dictionary goes the other way: the base class fills the mask, then SetFields decodes it back
 * into the private fields. Variant bits sit in the low byte (1, 2, 4) and level bits in the second
 * byte (256 to 4096). WinScore looks the target score up in the WinScores table, and MatchType
 * renders it, e.g. "Draw to 120".
 */
using System;
using System.Collections.Generic;

public class Match : ModelBase
{
    /// <summary>
    /// Declaration order matters: SetVariantFromMask steps through these by integer value from
    /// Fives to Block.
    /// </summary>
    public enum VariantType
    {
        Fives,
        Draw,
        Block
    }

    /// <summary>
    /// Low to Tutorial are stepped through by integer value when decoding, and map to mask bits 8
    /// to 12 in that order.
    /// </summary>
    public enum WinScoreLevelType
    {
        Low,
        Medium,
        High,
        Blitz,
        Tutorial
    }

    public enum SyncState
    {
        /// <summary>
        /// Has no Serializable attribute, so it is never read from or written to dictionaries and
        /// is set only by code.
        /// </summary>
        NotSynced,
        Synced
    }

    public const string DataKey = "match_data";
    protected const string MaskKey = "mask";

    private VariantType _variant;
    private WinScoreLevelType _winScoreLevel;

    [@Serializable("updated", Serializable.Mode.Both)]
    public DateTime? updatedDate;
    [@Serializable("created", Serializable.Mode.Both)]
    public DateTime? createdDate;

    [@Serializable(DataKey, Serializable.Mode.Both)]
    public Dictionary<string, object> data;

    /// <summary>
    /// Worked value: Draw with Medium gives 0x2 | 0x200 = 0x202 = 514.
    /// </summary>
    [@Serializable(MaskKey, Serializable.Mode.Both)]
    public int MatchTypeMask;

    public SyncState syncState;

    public static class WinScores
    {
        /// <summary>
        /// Constructor arguments run in the order Low, Medium, High, Blitz, Tutorial.
        /// </summary>
        public struct GameType
        {
            public int Low;
            public int Medium;
            public int High;
            public int Blitz;
            public int Tutorial;

            public GameType(int l, int m, int h, int b, int t)
            {
                Low = l;
                Medium = m;
                High = h;
                Blitz = b;
                Tutorial = t;
            }
        }

        /// <summary>
        /// For example, Fives targets 100, 150 and 250 for Low, Medium and High, 100 for Blitz and
        /// 50 for Tutorial.
        /// </summary>
        public static GameType Fives = new GameType(100, 150, 250, 100, 50);

        public static GameType Draw = new GameType(80, 120, 200, 50, 50);

        public static GameType Block = new GameType(50, 100, 150, 30, 50);
    }

    /// <summary>
    /// With a null dictionary nothing is loaded, so the mask stays 0 and the fields stay at
    /// Fives/Low until a setter runs.
    /// </summary>
    public Match()
        : base(null)
    {
    }

    public Match(Dictionary<string, object> dict)
        : base(dict)
    {
    }

    /// <summary>
    /// Looks up by variant, then by level; e.g. Block with High returns 150. The trailing 0 is
    /// reached only for values outside the declared enum members.
    /// </summary>
    public int WinScore
    {
        get
        {
            switch (Variant)
            {
                case VariantType.Fives:
                    switch (WinScoreLevel)
                    {
                        case WinScoreLevelType.Low:
                            return WinScores.Fives.Low;
                        case WinScoreLevelType.Medium:
                            return WinScores.Fives.Medium;
                        case WinScoreLevelType.High:
                            return WinScores.Fives.High;
                        case WinScoreLevelType.Blitz:
                            return WinScores.Fives.Blitz;
                        case WinScoreLevelType.Tutorial:
                            return WinScores.Fives.Tutorial;
                    }
                    break;
                case VariantType.Draw:
                    switch (WinScoreLevel)
                    {
                        case WinScoreLevelType.Low:
                            return WinScores.Draw.Low;
                        case WinScoreLevelType.Medium:
                            return WinScores.Draw.Medium;
                        case WinScoreLevelType.High:
                            return WinScores.Draw.High;
                        case WinScoreLevelType.Blitz:
                            return WinScores.Draw.Blitz;
                        case WinScoreLevelType.Tutorial:
                            return WinScores.Draw.Tutorial;
                    }
                    break;
                case VariantType.Block:
                    switch (WinScoreLevel)
                    {
                        case WinScoreLevelType.Low:
                            return WinScores.Block.Low;
                        case WinScoreLevelType.Medium:
                            return WinScores.Block.Medium;
                        case WinScoreLevelType.High:
                            return WinScores.Block.High;
                        case WinScoreLevelType.Blitz:
                            return WinScores.Block.Blitz;
                        case WinScoreLevelType.Tutorial:
                            return WinScores.Block.Tutorial;
                    }
                    break;
            }
            return 0;
        }
    }

    public static string StringForVariant(VariantType variant)
    {
        // The default label shares the Fives branch, so any undeclared value also yields "Fives".
        switch (variant)
        {
            case VariantType.Fives:
            default:
                return "Fives";
            case VariantType.Draw:
                return "Draw";
            case VariantType.Block:
                return "Block";
        }
    }

    public VariantType Variant
    {
        get
        {
            return _variant;
        }
        set
        {
            // Setting either property rebuilds the whole mask from both fields.
            _variant = value;
            SetMask();
        }
    }

    public string VariantString
    {
        get
        {
            return StringForVariant(_variant);
        }
    }

    public WinScoreLevelType WinScoreLevel
    {
        get
        {
            return _winScoreLevel;
        }
        set
        {
            _winScoreLevel = value;
            SetMask();
        }
    }

    public string MatchType
    {
        get
        {
            // For example, Fives with High gives "Fives to 250".
            return string.Format("{0} to {1}", VariantString, WinScore);
        }
    }

    /// <summary>
    /// Overwrites the mask completely, so any other bits loaded earlier are dropped.
    /// </summary>
    private void SetMask()
    {
        int variantMask = MaskForVariant(Variant);
        int winScoreLevelMask = MaskForWinScoreLevel(WinScoreLevel);
        MatchTypeMask = variantMask | winScoreLevelMask;
    }

    /// <summary>
    /// One bit per variant in the low byte; an unknown value contributes no bit.
    /// </summary>
    private int MaskForVariant(VariantType variant)
    {
        if (variant == VariantType.Fives)
        {
            return 0x1;
        }
        else if (variant == VariantType.Draw)
        {
            return 0x2;
        }
        else if (variant == VariantType.Block)
        {
            return 0x4;
        }
        return 0x0;
    }

    public int MaskForWinScoreLevel(WinScoreLevelType level)
    {
        // + binds tighter than <<, so each branch shifts by 8 plus the offset: Low 256, Medium
        // 512, High 1024, Blitz 2048, Tutorial 4096.
        int shiftAmount = 8;

        if (level == WinScoreLevelType.Low)
        {
            return 0x1 << shiftAmount;
        }
        else if (level == WinScoreLevelType.Medium)
        {
            return 0x1 << shiftAmount + 1;
        }
        else if (level == WinScoreLevelType.High)
        {
            return 0x1 << shiftAmount + 2;
        }
        else if (level == WinScoreLevelType.Blitz)
        {
            return 0x1 << shiftAmount + 3;
        }
        else if (level == WinScoreLevelType.Tutorial)
        {
            return 0x1 << shiftAmount + 4;
        }
        return 0x0;
    }

    private void SetVariantFromMask()
    {
        // Keeps only the low byte and picks the first variant, in enum order, whose bit is set. If
        // none is set, _variant keeps its previous value. Writing the backing field avoids the
        // setter, so the loaded mask is not rebuilt.
        int variantMask = MatchTypeMask & 0xFF;
        for (Match.VariantType t = Match.VariantType.Fives; t <= Match.VariantType.Block; t = (Match.VariantType) ((int) t + 1))
        {
            if ((variantMask & MaskForVariant(t)) != 0)
            {
                _variant = t;
                break;
            }
        }
    }

    private void SetWinScoreLevelFromMask()
    {
        // Keeps only the second byte; e.g. a mask of 0x202 leaves 0x200, which decodes to Medium.
        // With no level bit set, _winScoreLevel keeps its previous value.
        int winScoreLevelMask = MatchTypeMask & 0xFF00;
        // With no break, the highest matching bit among Low to Tutorial wins.
        for (Match.WinScoreLevelType t = Match.WinScoreLevelType.Low; t <= Match.WinScoreLevelType.Tutorial; t = (Match.WinScoreLevelType) ((int) t + 1))
        {
            if ((winScoreLevelMask & MaskForWinScoreLevel(t)) != 0)
            {
                _winScoreLevel = t;
            }
        }
    }

    private void SetMatchTypeFromMask()
    {
        // Both steps write backing fields only, so neither changes MatchTypeMask.
        SetVariantFromMask();
        SetWinScoreLevelFromMask();
    }

    protected override void SetFields(Dictionary<string, object> dict)
    {
        // The base call must run first so that MatchTypeMask is loaded before it is decoded. If
        // the dictionary has no "mask", the current mask is decoded instead.
        base.SetFields(dict);
        SetMatchTypeFromMask();
    }
}
