namespace ExtServerLib.Log
{
    public enum LogingSpace
    {
        ERR = 0,
        WARN,
        COMM,
        OUTPUT_1,
        OUTPUT_2,
        OUTPUT_3, 
        CONSOLE,
        Max,

        // 同じ意味の区分の別名
        Error = ERR,
        Waring = WARN,
        Event = COMM,
        Info = OUTPUT_1,
        Trace = OUTPUT_2,
        Debug = CONSOLE,
    }
}
