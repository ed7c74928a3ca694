/*
 * Names two save destinations for Yotei data: a CSV file or a server.
 */
namespace ActivitySchedule.Settings
{
    enum YoteiDataSaveTo
    {
        CsvFile,
        Server,
    }
}
