/*
 * Exception types signalling unsupported archive formats and failed extraction or compression.
 */
using System;

namespace SevenZipWrapper
{
    public class NotSupportedFormatException : Exception
    {
    }

    public class ExtractFailedException : Exception
    {
    }

    public class CompressionFailedException : Exception
    {
    }
}
