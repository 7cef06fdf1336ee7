using System;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Security;

namespace Garnotix.Common.ExceptionHandling {
    /// <summary>
    /// Thrown when a hardware error occurs.
    /// </summary>
    [Serializable()]
    public class HardwareException : Exception {
        /// <summary>
        /// Constructors without a device keep "unknown". One given explicitly replaces it, even
        /// when that value is null.
        /// </summary>
        private readonly string m_device = "unknown";

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareException"/> class.
        /// </summary>
        public HardwareException() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public HardwareException(string message) : base(message) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="device">The device.</param>
        public HardwareException(string message, string device) : base(message) {
            this.m_device = device;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public HardwareException(string message, Exception innerException) : base(message, innerException) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="device">The device.</param>
        /// <param name="innerException">The inner exception.</param>
        public HardwareException(string message, string device, Exception innerException) 
            : base(message, innerException) {
            this.m_device = device;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected HardwareException(SerializationInfo info, StreamingContext context) : base(info, context) {
            if (info != null) {
                // This key must match the one written in GetObjectData. GetValue throws
                // SerializationException when the key is absent.
                this.m_device = (string) info.GetValue("m_device", typeof (string));
            }
        }

        /// <summary>
        /// Gets the device that caused exception.
        /// </summary>
        public string Device {
            get {
                return this.m_device;
            }
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="SerializationInfo"/> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        /// <PermissionSet>
        /// 	<IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter"/>
        /// </PermissionSet>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            if (info != null) {
                // Renaming this key breaks reading exceptions serialized under the old name.
                info.AddValue("m_device", this.m_device);
            }
            // The base call runs even when info is null. The null check only skips adding the
            // device.
            base.GetObjectData(info, context);
        }
    }
}
