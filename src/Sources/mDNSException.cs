using System;
using System.Runtime.Serialization;

namespace CALDEZO.mDNS
{
    /// <summary>
    /// The exception that is thrown when an error happens in a <see cref="mDNS"/> instance.
    /// </summary>
    [Serializable]
    public class mDNSException : Exception
    {
        #region Properties
        /// <summary>
        /// Null when the exception was created without a status code.
        /// </summary>
        private mStatus? _mStatus = null;

        /// <summary>
        /// Gets values that indicate the error that occurred when an Init, StartBrowse, ...
        /// operation caused an error.
        /// </summary>
        public mStatus? mStatus
        {
            // Null means the failure did not come with a native status, as with a null pointer
            // returned from Init.
            get { return _mStatus; }
            set { _mStatus = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="mDNSException"/> class.
        /// </summary>
        public mDNSException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="mDNSException"/> class with
        /// a specified error message.
        /// </summary>
        /// <param name="message">
        /// A message that describes the error.
        /// </param>
        public mDNSException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="mDNSException"/> class with
        /// a specified error message and a reference to the inner exception that is
        /// the cause of this exception.
        /// </summary>
        /// <param name="messages">
        /// A message that describes the error.
        /// </param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception.
        /// </param>
        public mDNSException(string messages, Exception innerException)
            : base(messages, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="mDNSException"/> class with
        /// a specified error code.
        /// </summary>
        /// <param name="status">
        /// <see cref="mStatus"/> value that specifies the type of error that occurred.
        /// </param>
        public mDNSException(mStatus status)
            : this()
        {
            // The status is assigned after the base constructor runs, so it is never part of the
            // message.
            this.mStatus = status;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="mDNSException"/> class with
        /// a specified error code and a specified error message.
        /// </summary>
        /// <param name="status">
        /// <see cref="mStatus"/> value that specifies the type of error that occurred.
        /// </param>
        /// <param name="message">
        /// A message that describes the error.
        /// </param>
        public mDNSException(mStatus status, string message)
            : this(message)
        {
            // Message and status are stored independently; the message text does not include the
            // code.
            this.mStatus = status;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="mDNSException"/> class with
        /// a specified error code and a specified error message and reference to
        /// the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="status">
        /// <see cref="mStatus"/> value that specifies the type of error that occurred.
        /// </param>
        /// <param name="messages"></param>
        /// <param name="innerException"></param>
        public mDNSException(mStatus status, string messages, Exception innerException)
            : this(messages, innerException)
        {
            // Chains through the message-and-inner constructor, then records the status.
            this.mStatus = status;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="mDNSException"/> class with
        /// serialized data.
        /// </summary>
        /// <param name="info">
        /// The object that holds the serialized object data.
        /// </param>
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        protected mDNSException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                // The key "mStatus" and the nullable type must match GetObjectData, or
                // deserialization fails or loses the code.
                mStatus = (mStatus?)info.GetValue("mStatus", typeof(mStatus?));
            }
        }
        #endregion

        #region ISerializable
        /// <summary>
        /// When overridden in a derived class, sets the <see cref="SerializationInfo"/>
        /// with information about the exception.
        /// </summary>
        /// <param name="info">
        /// The <see cref="SerializationInfo"/> that holds the serialized object data
        /// about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="StreamingContext"/> that contains contextual information
        /// about the source or destination.
        /// </param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first so the exception's standard fields survive alongside the
            // status.
            base.GetObjectData(info, context);

            if (info != null)
            {
                // Stored as a nullable value, so a missing status round-trips as null.
                info.AddValue("mStatus", mStatus);
            }
        }
        #endregion
    }
}
