namespace Common.Data.Common
{
    using System;

    using global::Common.Interfaces.Data;
    using global::Common.Interfaces.Enums;

    using Seldavex.MvvmTools.Helpers.Implementations;

    /// <summary>
    /// Class ClientData.
    /// Implements the <see cref="Address" />
    /// Implements the <see cref="Common.Interfaces.Data.IClientData" />
    /// </summary>
    /// <seealso cref="Address" />
    /// <seealso cref="Common.Interfaces.Data.IClientData" />
    public class ClientData : Address, IClientData
    {
        /// <summary>
        /// Each new client gets a fresh identifier. A loaded or copied value replaces it through
        /// the setter.
        /// </summary>
        private Guid m_guid = Guid.NewGuid();
        private string? m_firstName;
        private string? m_lastName;
        private string? m_middleName;
        private Gender m_gender;
        private DateTime? m_dateOfBirth;
        private string? m_number;
        private string? m_ssn;
        private string? m_createdBy;
        /// <summary>
        /// Uses local time at construction; a record that is loaded must set CreatedDate explicitly
        /// or it keeps the construction time.
        /// </summary>
        private DateTime m_createdDate = DateTime.Now;
        /// <summary>
        /// New clients are active until IsActive is set to false.
        /// </summary>
        private bool m_isActive = true;
        private string? m_physician;
        private string? m_comment;

        #region Implementation of IClientData

        public int? ClientId { get; set; }

        /// <summary>
        /// Gets or sets the Client's GUID (unique identifier).
        /// </summary>
        /// <value>The GUID.</value>
        public Guid Guid
        {
            get { return m_guid; }
            set { SetProperty(value, ref m_guid); }
        }
        /// <summary>
        /// Gets or sets the client's first name.
        /// </summary>
        /// <value>The first name.</value>
        public string? FirstName
        {
            get { return m_firstName; }
            set { SetProperty(value, ref m_firstName); }
        }
        /// <summary>
        /// Gets or sets the client's last name.
        /// </summary>
        /// <value>The last name.</value>
        public string? LastName
        {
            get { return m_lastName; }
            set { SetProperty(value, ref m_lastName); }
        }
        /// <summary>
        /// Gets or sets the client's middle name.
        /// </summary>
        /// <value>The middle name.</value>
        public string? MiddleName
        {
            get { return m_middleName; }
            set { SetProperty(value, ref m_middleName); }
        }
        /// <summary>
        /// Gets or sets the client's <see cref="Gender"/>.
        /// </summary>
        /// <value>The gender.</value>
        public Gender Gender
        {
            get { return m_gender; }
            set { SetProperty(value, ref m_gender); }
        }
        /// <summary>
        /// Gets or sets the client's date of birth.
        /// </summary>
        /// <value>The date of birth.</value>
        public DateTime? DateOfBirth
        {
            get { return m_dateOfBirth; }
            set { SetProperty(value, ref m_dateOfBirth); }
        }
        /// <summary>
        /// Gets or sets the client's ID.  This could be a client number or any other ID.
        /// </summary>
        /// <value>The number.</value>
        public string? Number
        {
            get { return m_number; }
            set { SetProperty(value, ref m_number); }
        }
        /// <summary>
        /// Gets or sets the client's Social Security Number.
        /// </summary>
        /// <value>The ssn.</value>
        public string? SSN
        {
            get { return m_ssn; }
            set { SetProperty(value, ref m_ssn); }
        }

        /// <summary>
        /// Gets or sets the originator (who created this client).
        /// </summary>
        /// <value>The created by.</value>
        public string? CreatedBy
        {
            get { return m_createdBy; }
            set { SetProperty(value, ref m_createdBy); }
        }
        /// <summary>
        /// Gets or sets the date that the client was created.
        /// </summary>
        /// <value>The date and time of client creation.</value>
        public DateTime CreatedDate
        {
            get { return m_createdDate; }
            set { SetProperty(value, ref m_createdDate); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [active].
        /// </summary>
        /// <value><c>true</c> if this client data is active; otherwise, <c>false</c>.</value>
        public bool IsActive
        {
            get { return m_isActive; }
            set { SetProperty(value, ref m_isActive); }
        }
        /// <summary>
        /// Gets or sets the physician for this client.
        /// </summary>
        /// <value>The physician.</value>
        public string? Physician
        {
            get { return m_physician; }
            set { SetProperty(value, ref m_physician); }
        }
        /// <summary>
        /// Gets or sets comments or any other notes.
        /// </summary>
        /// <value>The comment.</value>
        public string? Comment
        {
            get { return m_comment; }
            set { SetProperty(value, ref m_comment); }
        }
        #endregion
        #region Implementation of IClientData
        /// <summary>
        /// Clones the specified client data.
        /// </summary>
        /// <returns>a copy of the current <see cref="IClientData"/> into the specified <see cref="IClientData"/>.</returns>
        public IClientData Clone()
        {
            // Locks on this instance so that a copy is not taken while another thread holding the
            // same lock changes the fields. Setters do not lock, so they are not held off by it.
            lock (this)
            {
                // The fields are copied into a new, empty ClientData, which gets its own Guid
                // before the copy runs.
                return CloneHelper.Clone<ClientData>(this, new ClientData());
            }
        }
        #endregion
    }
}
