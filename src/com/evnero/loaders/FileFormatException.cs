/*
 * Exception with only a message; the AC3D loader throws it on malformed files.
 */
using System;
namespace com.evnero.loaders
{
   public class FileFormatException : Exception
   {
      public FileFormatException(string msg) : base(msg)
      {
      }
   }

}
