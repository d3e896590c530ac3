using MsgPack;
using MsgPack.Serialization;


namespace QuavoTo
{
	/// <summary>
	/// API の Response の基礎クラス
	/// </summary>
	public class ApiResponse
	{
		/// <summary>
		/// 初期化
		/// </summary>
		public ApiResponse()
		{
		}
	}
}
