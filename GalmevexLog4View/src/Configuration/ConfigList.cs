/*
 * A serializable list of configuration items that adds nothing to List.
 */
using System;
using System.Collections.Generic;

namespace Galmevex.Log4View.Configuration
{
    [Serializable]
    public class ConfigList<T> : List<T>
    {
    }
}
