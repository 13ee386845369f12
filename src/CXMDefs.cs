/*
 * Declares the media folder types and the shared constants. These cover the folder name for each
 * media type, the XMedia folder and its user and update file names, and a user-info XML template.
 * They also give three consecutive server ports, the socket buffer size and a version string.
 */
namespace NorneRo
{
	/// <summary>
	/// XMEDIAWEB is the first member, so it is the value a FOLDERTYPE field holds by default.
	/// </summary>
	public enum FOLDERTYPE { XMEDIAWEB, XMEDIAOTHER, XMEDIABOOK, XMEDIAIMAGE, XMEDIAAUDIO,
		XMEDIAVIDEO, XMEDIASOFT, XMEDIAURL, XMEDIAUSER, XMEDIATMP };

	class CXMDefs
	{
		//链接：指向用户自己的资员，服务器端管理的网络资源。
		public const string XM_strXMWeb ="Web";
		//其它：用户自己的文件。
		public const string XM_strXMOther ="Other";
		//图书：Microsoft Reader 格式的文件。
		public const string XM_strXMBook ="Book";
		//图片：用户手机内部添加的图像文件。
		public const string XM_strXMImage ="Image";
		//音频：用户手机内部添加的音频文件
		public const string XM_strXMAudio ="Audio";
		//视频：用户手机内部添加的视频文件
		public const string XM_strXMVideo = "Video";
		//软件：用户安装的软件。
		public const string XM_strXMSoft="Soft";
		//附件:
		public const string XM_strXMUrl = "Url";
		//用户:
		public const string XM_strXMUser = "user";
		//临时:
		public const string XM_strXMTmp = "Tmp";

		//Xmedia :用于存储配置文件和脱机文件
		public const string XM_strXMedia = "XMedia";
		//用户资料存储文件名
		public const string XM_strXMUserInfoFile = "user.xml";
		//自动更新程序使用
		public const string XM_strXMAutoUpdateFile = "update.xml";
		//用户资料存储内容格式:户资料格式:%s代替用户名和用户密码
		public const string XM_strXMUserInfoTextFmt = "<xmedia><User><name>%s</name><password>%s</password></User></xmedia>";

		//服务器端口
		public const int nInport = 5050;

		public const int nOutPort = 5051;

		public const int nFilePort = 5052;

		/// <summary>
		/// 1024 * 10 gives a buffer of 10240 bytes.
		/// </summary>
		public const int nBuffsize = 1024 * 10; //Socket缓冲尺寸
			
		//版本信息
		public const string XMVersion="10151";

	}
}
