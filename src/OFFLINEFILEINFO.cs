/*
 * Groups string fields that describe one offline file, from title and type through signature and
 * compressed path.
 */
namespace NorneRo
{
    public struct OFFLINEFILEINFO
    {
        public string strTitle;		//文件名
        public string strType;		//文件类型
        public string strSize;		//大小
        public string strDateTime;	//日期时间
        public string strSubject;
        public string strUrl;
        public string strSignature;	//签名
        public string strZiped;		//压缩路径
    }
}
