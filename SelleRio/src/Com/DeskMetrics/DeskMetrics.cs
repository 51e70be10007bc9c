using System;

namespace Com.DeskMetrics
{
    /// <summary>
    /// Succeeded is 0, and the values after it are numbered in order, so Failed is 1 and Cancelled
    /// is 2. Adding a member in the middle renumbers every member after it.
    /// </summary>
    public enum DMAExitState : int
    {
        Succeeded = 0,
        Failed,
        Cancelled
    }

    /// <summary>
    /// Error mode
    /// </summary>
    public enum DMAErrorMode : int
    {
        /// <summary>
        /// Fail silently
        /// </summary>
        FailSilent = 0,

        /// <summary>
        /// Raise exception
        /// </summary>
        RaiseException,
    }

    /// <summary>
    /// Session type
    /// </summary>
    public enum DMASessionType : int
    {
        /// <summary>
        /// Installer
        /// </summary>
        Installer = 0,

        /// <summary>
        /// Uninstaller
        /// </summary>
        Uninstaller,

        /// <summary>
        /// Application
        /// </summary>
        Application
    }


    /// <summary>
    /// Error code enum
    /// </summary>
    public enum DMAError : int
    {
        /// <summary>
        /// Ok
        /// </summary>
        DMA_ERR_OK = 0,

        /// <summary>
        /// Invalid argument
        /// </summary>
        DMA_ERR_INVALID_ARGUMENT = 1,

        /// <summary>
        /// Timeout
        /// </summary>
        DMA_ERR_TIMEOUT = 2,

        /// <summary>
        /// Exception
        /// </summary>
        DMA_ERR_EXCEPTION = 3,

        /// <summary>
        /// Time check failed
        /// </summary>
        DMA_ERR_TIME_CHECK_FAILED = 4,

        /// <summary>
        /// String encoding failed
        /// </summary>
        DMA_ERR_STRING_ENCODING_FAILED = 5,

        /// <summary>
        /// Event name too long
        /// </summary>
        DMA_ERR_EVENT_NAME_TOO_LONG = 6,

        /// <summary>
        /// Event body too long
        /// </summary>
        DMA_ERR_EVENT_BODY_TOO_LONG = 7,

        /// <summary>
        /// Property name too long
        /// </summary>
        DMA_ERR_PROPERTY_NAME_TOO_LONG = 8,

        /// <summary>
        /// Property name contains invalid character
        /// </summary>
        DMA_ERR_PROPERTY_NAME_INVALID_CHAR = 9,

        /// <summary>
        /// No such property
        /// </summary>
        DMA_ERR_NO_SUCH_PROPERTY = 10,

        /// <summary>
        /// Incompatible property type
        /// </summary>
        DMA_ERR_INCOMPATIBLE_PROPERTY_TYPE = 11,

        /// <summary>
        /// Invalid JSON
        /// </summary>
        DMA_ERR_INVALID_JSON = 12,

        /// <summary>
        /// DMA is not started
        /// </summary>
        DMA_ERR_NOT_STARTED = 13,

        /// <summary>
        /// Already started
        /// </summary>
        DMA_ERR_ALREADY_STARTED = 14,

        /// <summary>
        /// Insufficient buffer
        /// </summary>
        DMA_ERR_INSUFFICIENT_BUFFER = 15,

        /// <summary>
        /// Invalid path
        /// </summary>
        DMA_ERR_INVALID_PATH = 16,
    }
}
