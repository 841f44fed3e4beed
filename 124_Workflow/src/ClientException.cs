using System;
using System.Runtime.Serialization;

/// <summary>
/// Client Exception
/// </summary>
[Serializable]
public class ClientException : Exception
{
    /// <summary>
    /// Client Exception
    /// </summary>
    protected ClientException(SerializationInfo info, StreamingContext context)
	    : base (info, context)
    {
    }


    /// <summary>
    /// Client Exception
    /// </summary>
    public ClientException(string message, Exception inner)
	    : base (message, inner)
    {
    }

    /// <summary>
    /// Client Exception
    /// </summary>
    public ClientException(string message)
	    : base (message)
    {
    }

    /// <summary>
    /// Client Exception
    /// </summary>
    public ClientException()
    {
    }
}
