/*
 * Sorts a fixed-length array of integer steps (0 as a rest, a positive value as an input) into
 * named tricks, and looks up each trick's key string and point value. CheckAdlib runs every
 * private predicate on the same array and collects the ones that match. A caller can then pass
 * each result to GetName and GetPoint. The predicates keep no state between calls and never change
 * the array. Most of them only recognise particular lengths (8, 16 or 32) and return false for
 * others. The array must not be empty, because IsNiceStart reads index 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class AdlibChecker
{
    /// <summary>
    /// Every member has an entry in both lookup tables built by the constructor. CheckAdlib adds
    /// its matches in the same order as the members are declared here.
    /// </summary>
    public enum Trick
    {
        NiceStart,
        NiceAccent,
        NiceBase,
        OffBeat,
        Tricky,
        QuickBeat,
        Syncopation,
        SnareRoll,
        Break,
        Freedom,
        PretyWoman,
        RockYou,
        Ringo,
        EightBeat,
        SixteenBeat,
        SkipOnBeat,
        Synchronization,
    }

    /// <summary>
    /// Holds the key string for each trick, returned by GetName. It is filled once in the
    /// constructor and not changed afterwards.
    /// </summary>
    Dictionary<Trick, string> trickNameDic;

    /// <summary>
    /// Holds the point value for each trick, returned by GetPoint. Synchronization carries the
    /// largest value, 20, and NiceStart the smallest, 3.
    /// </summary>
    Dictionary<Trick, int> trickPointDic;

    public AdlibChecker()
    {
        trickNameDic = new Dictionary<Trick, string>(){
            {Trick.NiceStart, "T_NICESTART"},
            { Trick.NiceAccent, "T_NICEACCENT"},
            { Trick.NiceBase, "T_NICEBASE"},
            { Trick.OffBeat, "T_OFFBEAT"},
            { Trick.Tricky, "T_TRICKY"},
            { Trick.QuickBeat, "T_QUICKBEAT"},
            { Trick.Syncopation, "T_SYNCOPATION"},
            { Trick.SnareRoll, "T_SNAREROLL"},
            { Trick.Break, "T_BREAK"},
            { Trick.Freedom, "T_FREEDOM"},
            { Trick.PretyWoman, "T_PRETYWOMAN"},
            { Trick.RockYou, "T_ROCKYOU"},
            { Trick.Ringo, "T_RINGO"},
            { Trick.EightBeat, "T_EIGHTBEAT"},
            { Trick.SixteenBeat, "T_SIXTEENBEAT"},
            { Trick.SkipOnBeat, "T_SKIPONBEAT"},
            { Trick.Synchronization, "T_SYNCHRONIZATION"},
        };

        trickPointDic = new Dictionary<Trick, int>
        {
            { Trick.NiceStart, 3},
            { Trick.NiceAccent, 5},
            { Trick.NiceBase, 5},
            { Trick.OffBeat, 7},
            { Trick.Tricky, 10},
            { Trick.QuickBeat, 6},
            { Trick.Syncopation, 8},
            { Trick.SnareRoll, 5},
            { Trick.Break, 8},
            { Trick.Freedom, 8},
            { Trick.PretyWoman, 5},
            { Trick.RockYou, 5},
            { Trick.Ringo, 5},
            { Trick.EightBeat, 6},
            { Trick.SixteenBeat, 6},
            { Trick.SkipOnBeat, 7},
            { Trick.Synchronization, 20},
        };
    }

    /// <summary>
    /// This is a plain dictionary lookup, so a Trick value outside the declared members throws
    /// KeyNotFoundException.
    /// </summary>
    public string GetName(Trick trick)
    {
        return trickNameDic[trick];
    }

    /// <summary>
    /// Same lookup as GetName, but against the point table, and it behaves the same way for
    /// undeclared values.
    /// </summary>
    public int GetPoint(Trick trick)
    {
        return trickPointDic[trick];
    }

    /// <summary>
    /// Each predicate is tested on its own against the same input, so one pattern can earn several
    /// tricks, but each trick appears at most once. An empty array throws in IsNiceStart. Example:
    /// a 16-step array filled with 8 yields exactly NiceStart, NiceAccent, QuickBeat, SnareRoll and
    /// PretyWoman. Tricky fails on that array because it has no rests, and Syncopation fails
    /// because index 8 is not a rest.
    /// </summary>
    public List<Trick> CheckAdlib(int[] beats)
    {
        List<Trick> tricks = new List<Trick>();

        if (IsNiceStart(beats))
        {
            tricks.Add(Trick.NiceStart);
        }

        if (IsNiceAccent(beats))
        {
            tricks.Add(Trick.NiceAccent);
        }

        if (IsNiceBase(beats))
        {
            tricks.Add(Trick.NiceBase);
        }

        if (IsOffBeat(beats))
        {
            tricks.Add
            (Trick.OffBeat);
        }

        if (IsTricky(beats))
        {
            tricks.Add(Trick.Tricky);
        }
        if (IsQuickBeat(beats))
        {
            tricks.Add(Trick.QuickBeat);
        }
        if (IsSyncopation(beats))
        {
            tricks.Add(Trick.Syncopation);
        }
        if (IsSnareRoll(beats))
        {
            tricks.Add(Trick.SnareRoll);
        }
        if (IsBreak(beats))
        {
            tricks.Add(Trick.Break);
        }
        if (IsFreedom(beats))
        {
            tricks.Add(Trick.Freedom);
        }
        if (IsPretyWoman(beats))
        {
            tricks.Add(Trick.PretyWoman);
        }
        if (IsRockYou(beats))
        {
            tricks.Add(Trick.RockYou);
        }
        if (IsRingo(beats))
        {
            tricks.Add(Trick.Ringo);
        }
        if (Is8Beat(beats))
        {
            tricks.Add(Trick.EightBeat);
        }
        if (Is16Beat(beats))
        {
            tricks.Add(Trick.SixteenBeat);
        }
        if (IsSkipOnBeat(beats))
        {
            tricks.Add(Trick.SkipOnBeat);
        }
        if (IsSynchronization(beats))
        {
            tricks.Add(Trick.Synchronization);
        }

        return tricks;
    }

    /// <summary>
    /// True when the first step has any input. It throws on an empty array.
    /// </summary>
    bool IsNiceStart(int[] beats)
    {
        return beats[0] > 0;
    }

    /// <summary>
    /// Only lengths 8, 16 and 32 are recognised, and any other length returns false. The value 8
    /// must sit at index 4 of every 8-step group. For a 16-step array that means indices 4 and 12.
    /// </summary>
    bool IsNiceAccent(int[] beats)
    {
        bool shouldAddTrick = false;
        if (beats.Length == 8)
        {
            if (beats[4] == 8)
            {
                shouldAddTrick = true;
            }
        }
        else if (beats.Length == 16)
        {
            if (beats[4] == 8 && beats[12] == 8)
            {
                shouldAddTrick = true;
            }
        }
        else if (beats.Length == 32)
        {
            if (beats[4] == 8 && beats[12] == 8 && beats[20] == 8 && beats[28] == 8)
            {
                shouldAddTrick = true;
            }
        }

        return shouldAddTrick;
    }

    /// <summary>
    /// Looks for the value 2 at every fourth index starting from 0. Lengths up to 8 check indices 0
    /// and 4, lengths 9 to 16 check indices 0 to 12, and a length of exactly 32 checks all eight
    /// positions from 0 to 28. Lengths above 16 other than 32 return false.
    /// </summary>
    bool IsNiceBase(int[] beats)
    {
        bool shouldAddTrick = false;
        if (beats.Length <= 8)
        {
            if (beats[0] == 2 && beats[4] == 2)
            {
                shouldAddTrick = true;
            }
        }
        else if (beats.Length <= 16)
        {
            if (beats[0] == 2 && beats[4] == 2 && beats[8] == 2 && beats[12] == 2)
            {
                shouldAddTrick = true;
            }
        }
        else if (beats.Length == 32)
        {
            if (beats[0] == 2 && beats[4] == 2 && beats[8] == 2 && beats[12] == 2 && beats[16] == 2 && beats[20] == 2 && beats[24] == 2 && beats[28] == 2)
            {
                shouldAddTrick = true;
            }
        }

        return shouldAddTrick;
    }

    /// <summary>
    /// Compares inputs on the first and third quarter of each 4-step group, and any input on an odd
    /// index rules the trick out. Example: 8 steps with inputs only at 2 and 6 give num1 = 0 and
    /// num2 = 2, so it matches. Adding an input at index 0 (1 &lt; 2) still matches. A further
    /// input at index 4 makes num1 equal num2, and the check fails.
    /// </summary>
    bool IsOffBeat(int[] beats)
    {
        int num1 = 0;
        int num2 = 0;
        bool twoBeatExist = false;

        for (int i = 0; i < beats.Length; i++)
        {
            if (beats[i] > 0)
            {
                if (i % 4 == 0) // 1拍目
                {
                    num1++;
                }
                if (i % 4 == 2) // 3拍目
                {
                    num2++;
                }
                if (i % 2 == 1)
                {
                    twoBeatExist = true;
                }
            }
        }

        // num2 > 1 requires at least two third-quarter inputs, so a single input at index 2 is not
        // enough.
        return num1 < num2 && num2 > 1 && !twoBeatExist;
    }

    /// <summary>
    /// Splits the steps into three groups: inputs on even indices, inputs on odd indices, and
    /// rests. Each group must be large enough, with thresholds that are float fractions of the
    /// length. For 16 steps that means at least 5 even inputs, 4 odd inputs and 5 rests; for 32
    /// steps it means 10, 8 and 10.
    /// </summary>
    bool IsTricky(int[] beats) // 3連符のトリック
    {
        int num1 = 0; // 偶数拍
        int num2 = 0; // 偶数拍の後
        for (int i = 0; i < beats.Length; i++)
        {
            if (beats[i] > 0) // tap
            {
                if (i % 2 == 0) // 偶数拍目
                {
                    num1++;
                }
                else
                {
                    num2++;
                }

            }
        }
        // beats.Length - num1 - num2 is the rest count, because each input step is counted in
        // exactly one of num1 or num2.
        return (num1 >= beats.Length / 3.2f) && (num2 >= (beats.Length / 4f)) && ((beats.Length - num1 - num2) >= beats.Length / 3.2f);
    }

    /// <summary>
    /// Matches when at most one step is a rest, for example 15 or 16 inputs out of 16.
    /// </summary>
    bool IsQuickBeat(int[] beats) // 紙一重で間に合うみたいなアド
    {
        int notZeroNum = 0;
        for (int i = 0; i < beats.Length; i++)
        {
            if (beats[i] > 0)
            {
                notZeroNum++;
            }
        }

        return notZeroNum >= beats.Length - 1;
    }

    /// <summary>
    /// Only even indices are examined. For 16 steps, every even index needs input except index 8,
    /// which must be a rest. For 32 steps, any one of three windows is enough: the same first-half
    /// pattern; a rest at 16 with inputs at 14, 18, 20 and 22; or a rest at 24 with inputs at 22,
    /// 26, 28 and 30. With 16 steps this can never match together with SkipOnBeat, because the two
    /// disagree on index 0.
    /// </summary>
    bool IsSyncopation(int[] beats)
    {
        bool shouldAddTrick = false;
        if (beats.Length == 16)
        {
            if (beats[0] > 0 && beats[2] > 0 && beats[4] > 0 && beats[6] > 0 && beats[8] == 0 && beats[10] > 0 && beats[12] > 0 && beats[14] > 0)
            {
                shouldAddTrick = true;
            }
        }
        else if (beats.Length == 32)
        {
            if (beats[0] > 0 && beats[2] > 0 && beats[4] > 0 && beats[6] > 0 && beats[8] == 0 && beats[10] > 0 && beats[12] > 0 && beats[14] > 0)
            {
                shouldAddTrick = true;
            }
            // The separate ifs act as a logical OR, so a later window that fails never clears an
            // earlier match.
            if (beats[14] > 0 && beats[16] == 0 && beats[18] > 0 && beats[20] > 0 && beats[22] > 0)
            {
                shouldAddTrick = true;
            }
            if (beats[22] > 0 && beats[24] == 0 && beats[26] > 0 && beats[28] > 0 && beats[30] > 0)
            {
                shouldAddTrick = true;
            }
        }

        return shouldAddTrick;
    }

    /// <summary>
    /// Tracks the current run of consecutive steps equal to 8; any other value, including a rest,
    /// restarts the count. The flag is set when a run reaches 4 and is never cleared. So runs of 5
    /// or more also match, while two separate runs of 3 do not.
    /// </summary>
    bool IsSnareRoll(int[] beats)
    {
        int notZeroNum = 0;
        bool shouldAddTrick = false;
        for (int i = 0; i < beats.Length; i++)
        {
            if (beats[i] == 8) // 同時打ち
            {
                notZeroNum++;
            }
            else
            {
                notZeroNum = 0;
            }
            if (notZeroNum == 4) // 継続
            {
                shouldAddTrick = true;
            }
        }
        return shouldAddTrick;
    }

    /// <summary>
    /// zeroNum starts at -1, so rests before the first input are not counted. A match needs exactly
    /// six rests between two inputs. Inputs at 2 and 9, with rests from 3 to 8, match. Gaps of five
    /// or seven rests do not, and trailing rests never count because no input follows them.
    /// </summary>
    bool IsBreak(int[] beats)
    {
        int zeroNum = -1;
        bool shouldAddTrick = false;
        for (int i = 0; i < beats.Length; i++)
        {
            if (beats[i] > 0) // 入力あり
            {
                if (zeroNum == 6) // 3拍分の休符を挟んでいる
                {
                    shouldAddTrick = true;
                }
                zeroNum = 0;
            }
            else
            {
                if (zeroNum >= 0)
                {
                    zeroNum++;
                }
            }
        }
        return shouldAddTrick;
    }

    /// <summary>
    /// num1 accumulates across all rest runs and counts each rest that is the fourth or later in
    /// its run; a run of six rests adds 3. Leading rests are skipped because zeroNum starts at -1.
    /// num1 and notZeroNum only grow, so the check inside the loop gives the same result as a
    /// single check at the end: at least three such rests and at least five inputs.
    /// </summary>
    bool IsFreedom(int[] beats)
    {
        int num1 = 0; // 休符の連続回数
        int zeroNum = -1; // 休符の数
        int notZeroNum = 0; // 入力数
        bool shouldAddTrick = false;
        for (int i = 0; i < beats.Length; i++)
        {
            if (beats[i] > 0)
            {
                notZeroNum++;
                zeroNum = 0;
            }
            else
            {
                if (zeroNum >= 0)
                {
                    zeroNum++;
                }
                if (zeroNum > 3)
                {
                    num1++;
                }
            }
            if (num1 > 2 && notZeroNum > 4)
            {
                shouldAddTrick = true;
            }
        }
        return shouldAddTrick;
    }

    /// <summary>
    /// Counts steps equal to 8 at indices divisible by 4, and requires that count to equal Length /
    /// 4 using integer division. For 16 steps, indices 0, 4, 8 and 12 must all be 8; other indices
    /// are ignored.
    /// </summary>
    bool IsPretyWoman(int[] beats)
    {
        int snareNum = 0;
        for (int i = 0; i < beats.Length; i++)
        {
            if (i % 4 == 0 && beats[i] == 8)
            {
                snareNum++;
            }
        }
        return snareNum == beats.Length / 4;
    }

    /// <summary>
    /// Requires an exact match with the 8-step unit 2,0,2,0,8,0,0,0. For 16 steps the unit is
    /// repeated twice and written out index by index. For 32 steps it is repeated four times and
    /// compared with SequenceEqual. Other lengths return false.
    /// </summary>
    bool IsRockYou(int[] beats)
    {
        bool shouldAddTrick = false;
        if (beats.Length == 16)
        {
            if (beats[0] == 2 && beats[2] == 2 && beats[4] == 8 && beats[6] == 0 && beats[8] == 2 && beats[10] == 2 && beats[12] == 8 && beats[14] == 0 && beats[1] == 0 && beats[3] == 0 && beats[5] == 0 && beats[7] == 0 && beats[9] == 0 && beats[11] == 0 && beats[13] == 0 && beats[15] == 0)
            {
                shouldAddTrick = true;
            }
        }
        else if (beats.Length == 32)
        {
            if (beats.SequenceEqual(new int[32] { 2, 0, 2, 0, 8, 0, 0, 0, 2, 0, 2, 0, 8, 0, 0, 0, 2, 0, 2, 0, 8, 0, 0, 0, 2, 0, 2, 0, 8, 0, 0, 0 }))
            {
                shouldAddTrick = true;
            }
        }
        return shouldAddTrick;
    }

    /// <summary>
    /// Checks only the first seven steps of each 16-step half: 2 at offsets 0 and 2, 4 or 6 at
    /// offsets 4 and 5, and 8 at offset 6. Offsets 1 and 3, and everything from offset 7 on, are
    /// not examined. For 32 steps both halves must match.
    /// </summary>
    bool IsRingo(int[] beats)
    {
        bool shouldAddTrick = false;
        if (beats.Length == 16)
        {
            if (beats[0] == 2 && beats[2] == 2)
            {
                if (beats[4] == 4 || beats[4] == 6)
                {
                    if (beats[5] == 4 || beats[5] == 6)
                    {
                        if (beats[6] == 8)
                        {
                            shouldAddTrick = true;
                        }
                    }
                }
            }
        }
        else if (beats.Length == 32)
        {
            if (beats[0] == 2 && beats[2] == 2)
            {
                if (beats[4] == 4 || beats[4] == 6)
                {
                    if (beats[5] == 4 || beats[5] == 6)
                    {
                        if (beats[6] == 8 && beats[16] == 2 && beats[18] == 2)
                        {
                            if (beats[20] == 4 || beats[20] == 6)
                            {
                                if (beats[21] == 4 || beats[21] == 6)
                                {
                                    if (beats[22] == 8)
                                    {
                                        shouldAddTrick = true;
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }
        return shouldAddTrick;
    }

    /// <summary>
    /// Shares its even-index pattern with Is16Beat: 2 at index 0, 8 at indices 4 and 12 (plus 20
    /// and 28 for 32 steps), and input at the other even indices. Index 8, and indices 16 and 24
    /// for 32 steps, are not checked. This version then clears the match if any odd index has
    /// input.
    /// </summary>
    bool Is8Beat(int[] beats)
    {
        bool shouldAddTrick = false;
        if (beats.Length == 16)
        {
            if (beats[0] == 2 && beats[2] > 0 && beats[4] == 8 && beats[6] > 0 && beats[10] > 0 && beats[12] == 8 && beats[14] > 0)
            {
                shouldAddTrick = true;
            }
            // This check runs after the pattern test and overrides it, so any odd-index input
            // cancels the match regardless of the even indices.
            if (beats[1] > 0 || beats[3] > 0 || beats[5] > 0 || beats[7] > 0 || beats[9] > 0 || beats[11] > 0 || beats[13] > 0 || beats[15] > 0)
            {
                shouldAddTrick = false;
            }
        }
        else if (beats.Length == 32)
        {
            if (beats[0] == 2 && beats[2] > 0 && beats[4] == 8 && beats[6] > 0 && beats[10] > 0 && beats[12] == 8 && beats[14] > 0 && beats[18] > 0 && beats[20] == 8 && beats[22] > 0 && beats[26] > 0 && beats[28] == 8 && beats[30] > 0)
            {
                shouldAddTrick = true;
            }
            if (beats[1] > 0 || beats[3] > 0 || beats[5] > 0 || beats[7] > 0 || beats[9] > 0 || beats[11] > 0 || beats[13] > 0 || beats[15] > 0 || beats[17] > 0 || beats[19] > 0 || beats[21] > 0 || beats[23] > 0 || beats[25] > 0 || beats[27] > 0 || beats[29] > 0 || beats[31] > 0)
            {
                shouldAddTrick = false;
            }
        }
        return shouldAddTrick;
    }

    /// <summary>
    /// Uses the same even-index pattern as Is8Beat but needs at least one odd-index input. For any
    /// array, at most one of the two can match.
    /// </summary>
    bool Is16Beat(int[] beats)
    {
        bool shouldAddTrick = false;
        if (beats.Length == 16)
        {
            if (beats[0] == 2 && beats[2] > 0 && beats[4] == 8 && beats[6] > 0 && beats[10] > 0 && beats[12] == 8 && beats[14] > 0)
            {
                if (beats[1] > 0 || beats[3] > 0 || beats[5] > 0 || beats[7] > 0 || beats[9] > 0 || beats[11] > 0 || beats[13] > 0 || beats[15] > 0)
                {
                    shouldAddTrick = true;
                }
            }
        }
        else if (beats.Length == 32)
        {
            if (beats[0] == 2 && beats[2] > 0 && beats[4] == 8 && beats[6] > 0 && beats[10] > 0 && beats[12] == 8 && beats[14] > 0 && beats[18] > 0 && beats[20] == 8 && beats[22] > 0 && beats[26] > 0 && beats[28] == 8 && beats[30] > 0)
            {
                if (beats[1] > 0 || beats[3] > 0 || beats[5] > 0 || beats[7] > 0 || beats[9] > 0 || beats[11] > 0 || beats[13] > 0 || beats[15] > 0 || beats[17] > 0 || beats[19] > 0 || beats[21] > 0 || beats[23] > 0 || beats[25] > 0 || beats[27] > 0 || beats[29] > 0 || beats[31] > 0)
                {
                    shouldAddTrick = true;
                }
            }
        }
        return shouldAddTrick;
    }

    /// <summary>
    /// Needs a rest on the first step of every 8-step group (indices 0 and 8, plus 16 and 24 for 32
    /// steps) and input on every other even index. Odd indices are ignored.
    /// </summary>
    bool IsSkipOnBeat(int[] beats)
    {
        bool shouldAddTrick = false;
        if (beats.Length == 16)
        {
            if (beats[0] == 0 && beats[2] > 0 && beats[4] > 0 && beats[6] > 0 && beats[8] == 0 && beats[10] > 0 && beats[12] > 0 && beats[14] > 0)
            {
                shouldAddTrick = true;
            }
        }
        else if (beats.Length == 32)
        {
            if (beats[0] == 0 && beats[2] > 0 && beats[4] > 0 && beats[6] > 0 && beats[8] == 0 && beats[10] > 0 && beats[12] > 0 && beats[14] > 0 && beats[16] == 0 && beats[18] > 0 && beats[20] > 0 && beats[22] > 0 && beats[24] == 0 && beats[26] > 0 && beats[28] > 0 && beats[30] > 0)
            {
                shouldAddTrick = true;
            }
        }
        return shouldAddTrick;
    }

    bool IsSynchronization(int[] beats)
    {
        return false;
    }
}
