/*
 * Declares four enums whose members have explicit values starting at zero, so each member converts
 * to and from a fixed integer.
 */
namespace AlviRo.Model
{
    public enum MainPageItemType
    {
        Zune = 0,
        Latest = 1,
        Popular = 2,
        GuessYouLike = 3
    }

    public enum CategoryDetailType
    {
        LATEST = 0,
        HOT = 1,
        RECOMMEND = 2
    }

    public enum SearchType
    {
        SOFT = 0,
        GAME = 1,
        TOPIC = 2
    }


    public enum SoftType
    {
        SOFT = 0,
        GAME = 1,
        UNKOWN = 2
    }
}
