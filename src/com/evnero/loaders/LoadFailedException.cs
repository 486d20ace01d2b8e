/*
 * Plain exception type carrying only a caller-supplied message for failed loads.
 */
using System;
namespace com.evnero.loaders
{


   public class LoadFailedException : Exception
   {
       public LoadFailedException(string msg) : base(msg)
       {
       }
   }
}
