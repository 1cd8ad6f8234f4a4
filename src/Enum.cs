/*
 * Declares value sets shared across the LiveUpdate namespace; only Frequency assigns explicit
 * values, counted in seconds, while the rest number their members in order from 0.
 */
namespace LiveUpdate 
{
    public enum Day
    {
        /// <summary>
        /// EveryDay takes 0, so EverySunday through EverySaturday take 1 through 7.
        /// </summary>
        EveryDay,
        EverySunday,
        EveryMonday,
        EveryTuesday,
        EveryWednesday,
        EveryThursday,
        EveryFriday,
        EverySaturday
    }

    public enum Time
    {
        /// <summary>
        /// Members take 0 through 23 in order, so casting one to int gives the number its name
        /// spells, e.g. (int)Time.Fifteen is 15.
        /// </summary>
        Zero,
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Ten,
        Eleven,
        Twelve,
        Thirteen,
        Fourteen,
        Fifteen,
        Sixteen,
        Seventeen,
        Eighteen,
        Nineteen,
        Twenty,
        TwentyOne,
        TwentyTwo,
        TwentyThree
    }

    public enum Frequency
    {
        /// <summary>
        /// None is 0; the rest are seconds, e.g. EveryDay is 3600 × 24 = 86400, and EveryMonth
        /// counts 30 days, 2,592,000.
        /// </summary>
        None,
        EveryDay = 3600 * 24, // 24 hours
        Every3Days = 3600 * 24 * 3, // Three days
        EveryWeek = 3600 * 24 * 7, // One week
        Every2Weeks = 3600 * 24 * 14, // Two weeks
        EveryMonth = 3600 * 24 * 30, // One month
        Every2Months = 3600 * 24 * 30 * 2 // Two months
    }

    public enum ListType
    {
       UtilityList,
       DriverList,
       BiosList,
       PatchList,
       ItemList,
    }

    public enum LiveUpdateStatus
    {
        Idle,
        Busy_In_Updating,
        New_Program_For_Update
    }
}
