/*
 * Shared return codes and limits for the schedule server.
 */
namespace ActivityScheduleServer
{
	// 行動予定サーバーの戻り値と制限値
	static class Resources
	{
		/// <summary>
		/// RETURN_ERROR shares the value 1 with RETURN_ACTIVITYSCHEDULE_FILE_NOT_PREPARED.
		/// </summary>
		public const int RETURN_SUCCESS = 0;
		public const int RETURN_ERROR = 1;
		public const int RETURN_ARGUMENT_ERROR = 128;
		// YoteiFileControl.mCheckStatus の戻り値
		public const int RETURN_ACTIVITYSCHEDULE_FILE_NOT_PREPARED = 1;
		public const int RETURN_ACTIVITYSCHEDULE_FILE_SAVE_ERROR = 2;
		// 予定データの番号の最小値
		public const int YOTEI_INDEX_MINIMUM_VALUE = 1;
	}
}
