/*
 * Holds the language and symbol-set settings plus the default word-list type for four test kinds,
 * each member with its own access level. The language is taken from the suite configuration's
 * culture when an instance is built, so SuiteProps.Configuration has to be set up before then. The
 * word-list defaults come from fixed WordListType values in the field initializers.
 */
using Common.Interfaces.Enums;

using Common.Config.Attributes;

using Common.SuiteTools;

using AccessLevel = Common.Interfaces.Enums.AccessLevel;

namespace Common.Config.Suite
{
    [AccessLevel(AccessLevel.Restricted, false)]
    public class LocalizationSettings : Settings
    {
        #region Fields

        private string m_language;
        private string m_symbolSet;
        private bool m_ignoreWordlistFileTypes;

        /// <summary>
        /// Mcl and Ucl share the same default, CID_W1, while Srt and Wr each start with their own
        /// type.
        /// </summary>
        private WordListType m_defaultSrtWordListType = WordListType.CID_W22;
        private WordListType m_defaultWrWordListType = WordListType.NU_6;
        private WordListType m_defaultMclWordListType = WordListType.CID_W1;
        private WordListType m_defaultUclWordListType = WordListType.CID_W1;
        #endregion Fields
        public LocalizationSettings()
        {
            // Culture is read only once, here, so later changes to the configuration do not reach
            // Language.
            m_language = SuiteProps.Configuration.Culture;
        }

        #region Properties

        [Group("Symbol_Group")]
        [View(ViewType.ComboBox)]
        [Label("Language_Desc")]
        [AccessLevel(AccessLevel.Restricted, false)]
        public string Language
        {
            get => m_language;
            set => SetProperty(value, ref m_language);
        }

        /// <summary>
        /// SymbolSet has no default and starts null, and it needs the Administrator level rather
        /// than Restricted.
        /// </summary>
        [Group("Symbol_Group")]
        [Label("AudSymbolSet_Desc")]
        [AccessLevel(AccessLevel.Administrator, false)]
        public string SymbolSet
        {
            get => m_symbolSet;
            set => SetProperty(value, ref m_symbolSet);
        }

        /// <summary>
        /// The word-list options are limited to the Developer access level.
        /// </summary>
        [Group("Wordlist Types")]
        [AccessLevel(AccessLevel.Developer, false)]
        public bool IgnoreWordListFileTypes
        {
            get => m_ignoreWordlistFileTypes;
            set => SetProperty(value, ref m_ignoreWordlistFileTypes);
        }

        /// <summary>
        /// Each default word-list type is an independent setting; nothing here checks it against
        /// IgnoreWordListFileTypes.
        /// </summary>
        [Group("Wordlist Types")]
        [AccessLevel(AccessLevel.Developer, false)]
        public WordListType DefaultSrtWordListType
        {
            get => m_defaultSrtWordListType;
            set => SetProperty(value, ref m_defaultSrtWordListType);
        }

        [Group("Wordlist Types")]
        [AccessLevel(AccessLevel.Developer, false)]
        public WordListType DefaultWrWordListType
        {
            get => m_defaultWrWordListType;
            set => SetProperty(value, ref m_defaultWrWordListType);
        }

        [Group("Wordlist Types")]
        [AccessLevel(AccessLevel.Developer, false)]
        public WordListType DefaultMclWordListType
        {
            get => m_defaultMclWordListType;
            set => SetProperty(value, ref m_defaultMclWordListType);
        }

        [Group("Wordlist Types")]
        [AccessLevel(AccessLevel.Developer, false)]
        public WordListType DefaultUclWordListType
        {
            get => m_defaultUclWordListType;
            set => SetProperty(value, ref m_defaultUclWordListType);
        }

        #endregion Properties
    }
}
