using System;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Garnotix.Common.Commands
{
    //! Exception class to be thrown by IsVisible and IsEnabled methods
    //! to explain why the command is disabled or shall not be shown in the PolyCommandForm system,
    //! e.g. because the user has not enough user rights or the command can currently not be executed
    //! because of internal errors.
    [Serializable]
    public class PolyCommandDisabledException : Exception
    {
        // This constructor is needed for serialization.
        protected PolyCommandDisabledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData, or the reason is lost when the
            // exception is deserialized.
            if(info != null)
                m_disabledReason = info.GetString("m_disabledReason");
        }

        public PolyCommandDisabledException()
            : base()
        {
        }

        public PolyCommandDisabledException(string message)
            : base(message)
        {
        }

        public PolyCommandDisabledException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public PolyCommandDisabledException(string message, string reason)
            : base(message)
        {
            m_disabledReason = reason;
        }

        public PolyCommandDisabledException(string message, string reason, Exception innerException)
            : base(message, innerException)
        {
            m_disabledReason = reason;
        }

        /// <summary>
        /// The constructors without a reason leave this empty rather than null; the reason-taking
        /// constructors and the setter can still store null.
        /// </summary>
        string m_disabledReason = String.Empty;
        //! Reason why the command is disabled.
        //! If the string is empty, there is no explanation.
        public string DisabledReason
        {
            get { return m_disabledReason; }
            set { m_disabledReason = value; }
        }

        #region ISerializable Members

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if(info != null)
                info.AddValue("m_disabledReason", m_disabledReason);
            // The reason is added first, and then the base class writes the message, the inner
            // exception and its other state.
            base.GetObjectData(info, context);
        }

        #endregion
    }
}
