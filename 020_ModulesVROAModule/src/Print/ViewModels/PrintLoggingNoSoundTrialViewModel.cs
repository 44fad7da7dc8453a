using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;

using Common.Data.VROA;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Print;
using Common.Print.ViewModels;
using Common.Print.Data.Enums;
using Common.Print.Views.Standard;
using Common.Print.ViewModels.Standard;

using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;

using Modules.VROAModule.ViewModels;
using Modules.VROAModule.Views;

namespace Modules.VROAModule.Print.ViewModels
{
    /// <summary>
    /// VROA Print Logging No Sound Trial View Model.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintLoggingNoSoundTrialViewModel : PrintElementViewModel
    {
        #region Private Members

        /// <summary>
        /// Local VRALoggingViewModel object
        /// </summary>
        VRALoggingViewModel m_loggingViewModel;

        /// <summary>
        /// ISession object for VROA
        /// </summary>
        ISession m_vroaSession;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public PrintLoggingNoSoundTrialViewModel()
            : base()
        {
            Name = "Logging No Sound Trial";
            GroupId = PrintElementGroupId.VROA;
            StatusText = Name;
        }
        #endregion



        #region Overridden Print Members
        /// <summary>
        /// Gets the default height of the print element.
        /// </summary>
        /// <value>
        /// The default height of the print element.
        /// </value>
        public override double? DefaultHeight
        {
            get
            {
                return 40;
            }
        }

        /// <summary>
        /// Gets the default width of the print element.
        /// </summary>
        /// <value>
        /// The default width of the print element.
        /// </value>
        public override double? DefaultWidth
        {
            get
            {
                return 750;
            }
        }


        /// <summary>
        /// Gets or sets the list of the sessions.
        /// </summary>
        /// <value>
        /// The sessions.
        /// </value>
        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;

                //Print Overrides Constructor assumption (when performing paste the sessions are assigned after the constructor is called).
                //Sets m_vroaSession and Sets the Loggedin viewmodel.
                if(Sessions != null)
                {
                    // Only the first session whose module is VROA is used; any later VROA sessions
                    // in the list are ignored for this element.
                    m_vroaSession = Sessions.FirstOrDefault(n => n.ModuleId == Common.Interfaces.Enums.ModuleId.VROA);
                    // When no VROA session is present the logging view model keeps whatever data
                    // it already had.
                    if (m_vroaSession != null)
                        SetLoggingVMData();
                }
            }
        }

       
        /// <summary>
        /// Loads data for the printed element.
        /// </summary>
        /// <param name="printing"><c>true</c> if data is loaded for printing; otherwise, <c>false</c>.</param>
        /// <returns>
        ///   <c>true</c> if the print element is loaded properly; otherwise, <c>false</c>.
        /// </returns>
        public override bool Load(bool printing)
        {
            base.Load(printing);

            //initial Load constructor
            if (m_loggingViewModel == null)
                m_loggingViewModel = new VRALoggingViewModel(SeldavexServiceProvider.ResolveOrDefault<Common.Interfaces.ModuleInterface.IModuleController>(), true);
       
            //sets the content and and queries the sesssions as to fill VRALoggingViewModel space if there are sessions. 
            Content = new VRALoggingNstTableView(m_loggingViewModel);
            // Sessions may be assigned before Load runs, so the data is refreshed here as well as
            // in the Sessions setter.
            SetLoggingVMData();

            if (Content != null)
            {
                if (!printing)
                {
                    SettingsView = new EmptyElementSettingsView(this);

                    //This element doesn't require any additional settings, since all
                    //the needed info is now located in the session settings
                }

                // Load always reports success, whether or not a data set was found.
                return true;
            }

            return true;
        }

        #endregion


        /// <summary>
        /// Queries the loggingViewModel with VRAData from the DataSet.
        /// </summary>
        private void SetLoggingVMData()
        {
            // A null session or a session without a VROA data set leaves the view model untouched.
            VROADataSet vroaData = PrintLoggingResultViewModel.FindDataSet(m_vroaSession);
       
            if (vroaData == null)
                return;

            // Sessions can be set before Load has created the view model, so it is created here on
            // demand.
            if (m_loggingViewModel == null)
                m_loggingViewModel = new VRALoggingViewModel(SeldavexServiceProvider.ResolveOrDefault<Common.Interfaces.ModuleInterface.IModuleController>(), true);
 
            // The suppressor holds back change handling while the three properties are set, so the
            // view sees only the finished state: the no-sound-trial table on, the results table
            // off, with the data set.
            using (Suppressor suppressor = new Suppressor(m_loggingViewModel, true))
            {
                m_loggingViewModel.ShowNoSoundTrialTable = true;
                m_loggingViewModel.ShowResultsTable = false;
                m_loggingViewModel.DataSet = vroaData;
            }

        }


    }
}
