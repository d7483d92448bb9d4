namespace Net.Tortevik.Destination.Dropbox.Business.Resources {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LocalStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocalStrings() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Net.Tortevik.Destination.Dropbox.Business.Resources.LocalStrings", typeof(LocalStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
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
        ///   Ищет локализованную строку, похожую на Error {0} occured while requesting account information: {1}..
        /// </summary>
        internal static string AccountInfoGetErrorMessage {
            get {
                return ResourceManager.GetString("AccountInfoGetErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Dropbox.Api1 is closed..
        /// </summary>
        internal static string DropboxApi1ClosedErrorMessage {
            get {
                return ResourceManager.GetString("DropboxApi1ClosedErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {unknown}.
        /// </summary>
        internal static string EmptyMessageText {
            get {
                return ResourceManager.GetString("EmptyMessageText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error {0} occured while deleting file &quot;{1}&quot;: {2}..
        /// </summary>
        internal static string FileDeleteErrorMessage {
            get {
                return ResourceManager.GetString("FileDeleteErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error occured while downloading file &quot;{0}&quot;: The downloaded data is empty..
        /// </summary>
        internal static string FileDownloadedIsNullErrorMessage {
            get {
                return ResourceManager.GetString("FileDownloadedIsNullErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error {0} occured while downloading file &quot;{1}&quot;: {2}..
        /// </summary>
        internal static string FileDownloadErrorMessage {
            get {
                return ResourceManager.GetString("FileDownloadErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error {0} occured while getting information on file &quot;{1}&quot;: {2}..
        /// </summary>
        internal static string FileGetMetadataErrorMessage {
            get {
                return ResourceManager.GetString("FileGetMetadataErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error {0} occured while searching files &quot;{1}&quot;: {2}..
        /// </summary>
        internal static string FileSearchErrorMessage {
            get {
                return ResourceManager.GetString("FileSearchErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error occured while uploading file &quot;{0}&quot;: The data to upload is empty. 
        ///        
        ///This is an internal error. The service cannot return an empty {1}..
        /// </summary>
        internal static string FileUploadEmptyDataMessage {
            get {
                return ResourceManager.GetString("FileUploadEmptyDataMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error occured while uploading file &quot;{0}&quot;: The chunked uploading session identifier is empty. 
        ///
        ///This is an internal error. The service cannot return an empty {1}..
        /// </summary>
        internal static string FileUploadEmptyIdMessage {
            get {
                return ResourceManager.GetString("FileUploadEmptyIdMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error {0} occured while uploading the file data &quot;{1}&quot;: {2}..
        /// </summary>
        internal static string FileUploadErrorMessage {
            get {
                return ResourceManager.GetString("FileUploadErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error {0} occured while creating a folder &quot;{1}&quot;: {2}..
        /// </summary>
        internal static string FolderCreateErrorMessage {
            get {
                return ResourceManager.GetString("FolderCreateErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error {0} occured while getting information on folder &quot;{1}&quot;: {2}..
        /// </summary>
        internal static string FolderGetMetadataErrorMessage {
            get {
                return ResourceManager.GetString("FolderGetMetadataErrorMessage", resourceCulture);
            }
        }
    }
}
