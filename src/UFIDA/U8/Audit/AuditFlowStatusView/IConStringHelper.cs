namespace UFIDA.U8.Audit.AuditFlowStatusView
{
	/// <summary>
	/// IConStringHelper 的摘要说明。
	/// </summary>
	public interface IConStringHelper
	{
		/// <summary>
		/// These parts are set one by one or filled by Parse, and are then put together by the
		/// string getters.
		/// </summary>
		string UID{set;get;}
		string PassWord{set;get;}
		string Catalog{set;get;}
		string Provider{set;get;}
		string DataSource{set;get;}
		string Timeout{set;get;}
		string CurrentLanguage{set;get;}
		/// <summary>
		/// 取得ODBC字符串
		/// </summary>
		/// <returns></returns>
		string ODBCString{get;}
		/// <summary>
		/// 取得OLEDB字符串
		/// </summary>
		/// <returns></returns>
		string OleDBString{get;}
		/// <summary>
		/// 取得OleDB字符串2
		/// </summary>
		/// <returns>无Provider前缀的OLEDB连接串</returns>
		string OleDBString2{get;}
		/// <summary>
		/// 获取最近发生的错误
		/// </summary>
		string LastError{get;}
		/// <summary>
		/// 解析用户传过来的字符串
		/// </summary>
		/// <param name="strCon">用户传入的约定格式的字符串</param>
		/// <returns>解析成功或者失败</returns>
		bool Parse(string strCon);
		/// <summary>
		/// 重新设置对象，清空缓冲区所有内容
		/// </summary>
		void Reset();
	}
}
