namespace NorneRo.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("NorneRo.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 您的设备不支持触屏，如果使用过程中遇到任何问题请克服之。.
        /// </summary>
        internal static string XMLANTipsText {
            get {
                return ResourceManager.GetString("XMLANTipsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 不能通过网络提取数据！.
        /// </summary>
        internal static string XMNoWebResponse {
            get {
                return ResourceManager.GetString("XMNoWebResponse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 数据请求不匹配!.
        /// </summary>
        internal static string XMPCRequestMatch {
            get {
                return ResourceManager.GetString("XMPCRequestMatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 爪爪快传-{0}-{1}%.
        /// </summary>
        internal static string XMProgressTextFMT {
            get {
                return ResourceManager.GetString("XMProgressTextFMT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 正在检索离线传输列表......
        /// </summary>
        internal static string XMQueryFilesReceived {
            get {
                return ResourceManager.GetString("XMQueryFilesReceived", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 请先登录，并开启WiFi账户进行连接.
        /// </summary>
        internal static string XMUnConnectWiFi {
            get {
                return ResourceManager.GetString("XMUnConnectWiFi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 未能解压PC端文件.
        /// </summary>
        internal static string XMUnzipFileError {
            get {
                return ResourceManager.GetString("XMUnzipFileError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 未能找PC端压缩文件.
        /// </summary>
        internal static string XMUnzipFileUnExist {
            get {
                return ResourceManager.GetString("XMUnzipFileUnExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 更新爪爪快传....
        /// </summary>
        internal static string XMUpdateMsg {
            get {
                return ResourceManager.GetString("XMUpdateMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 用户名或密码错误.
        /// </summary>
        internal static string XMUserPwdInvalid {
            get {
                return ResourceManager.GetString("XMUserPwdInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 爪爪快传.
        /// </summary>
        internal static string XMNorneRo {
            get {
                return ResourceManager.GetString("XMNorneRo", resourceCulture);
            }
        }
    }
}
