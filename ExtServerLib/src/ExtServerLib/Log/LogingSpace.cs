/*
 * Log categories of the server library, with Max last.
 */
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
    }
}
