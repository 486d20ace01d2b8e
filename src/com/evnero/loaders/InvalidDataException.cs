/*
 * Plain exception type carrying only a caller-supplied message for invalid data.
 */
using System;
namespace com.evnero.loaders
{
   public class InvalidDataException : Exception
   {
       public InvalidDataException(string msg) : base(msg)
       {
       }
   }
}
