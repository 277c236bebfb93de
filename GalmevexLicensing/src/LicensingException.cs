/*
 * Licensing errors surface as an ApplicationException that carries the underlying cause.
 */
using System;

namespace Galmevex.Licensing
{
   public class LicensingException : ApplicationException
   {
      /// <summary>
      /// Only constructor, so callers must supply both message and inner exception.
      /// </summary>
      public LicensingException(string message, Exception inner) : base(message, inner)
      {
      }
   }
}
