/*
 * Declares logging with a settable LogLevel threshold, for messages, items or exceptions.
 */
using DraveRen.Models;
using System;

namespace DraveRen.Services
{
    public interface ILogger
    {
        void SetLogLevel(LogLevel level);

        void Log(LogLevel level, string argument, string msg);
        void Log(LogLevel level, string argument, Item item);
        void Log(LogLevel level, Exception exception);
    }
}
