namespace Welmeno.CardManager.UI.Resources {
    /// <summary>
    ///   Косвенный класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс был автоматически создан средством StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class StringResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StringResources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Welmeno.CardManager.UI.Resources.StringResources", typeof(StringResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AboutApplicationView_Copyright {
            get {
                return ResourceManager.GetString("AboutApplicationView_Copyright", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поддержка 4 групп ключей активации.\r\nПоддержка входов в КриптоПро CSP по вводу пользовательского PIN с карты.\r\nПоддержка форматов карт:\r\nJaCarta-2 ГОСТ\r\nJaCarta-2 SE\r\nJaCarta-2 PKI/ГОСТ\r\nJaCarta-2 PRO/ГОСТ\r\nJaCarta-3 PKI/ГОСТ\r\nJaCarta-3 PKI/ГОСТ BIO\r\nJaCarta-3 PKI/ГОСТ Крипто.
        /// </summary>
        public static string AboutApplicationView_Features {
            get {
                return ResourceManager.GetString("AboutApplicationView_Features", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на О программе «Новый Линк PRO/ID».
        /// </summary>
        public static string AboutApplicationViewModel_ViewTitle {
            get {
                return ResourceManager.GetString("AboutApplicationViewModel_ViewTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление смарт-картами «Новый Линк PRO/ID».
        /// </summary>
        public static string Application_Title {
            get {
                return ResourceManager.GetString("Application_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Свяжитесь с технической поддержкой. Возможно, ошибка в приложении и мы уже работаем над её устранением. Указав тип проблемы и какую цифру вы видите на экране, мы сможем быстро помочь вам..
        /// </summary>
        public static string DiagnosticListViewModel_SupportText {
            get {
                return ResourceManager.GetString("DiagnosticListViewModel_SupportText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ⚠️ Чтобы ускорить решение, пожалуйста, добавьте к обращению счётчик ошибки: ~ {0} ~.
        /// </summary>
        public static string DiagnosticListViewModel_SupportText2 {
            get {
                return ResourceManager.GetString("DiagnosticListViewModel_SupportText2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нажмите правую кнопку мыши, затем — Exploring... и перейдите в эту папку..
        /// </summary>
        public static string IssueListView_Hint {
            get {
                return ResourceManager.GetString("IssueListView_Hint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нажмите правую кнопку мыши, затем — Exploring... и перейдите в эту папку..
        /// </summary>
        public static string IssueListView_Hint2 {
            get {
                return ResourceManager.GetString("IssueListView_Hint2", resourceCulture);
            }
        }
    }
}
