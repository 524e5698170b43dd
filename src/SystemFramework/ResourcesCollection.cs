/*
 * Pairs the type given at construction with a culture that callers set. Culture stays null until
 * it is assigned.
 */
using System;
using System.Globalization;

namespace Kingdee.BOS.SystemFramework
{
    /// <summary>
    /// 资源集合
    /// </summary>
    public class ResourcesCollection
    {
        private Type _typeInfo;
        private CultureInfo _culture;

        public ResourcesCollection(Type typeinfo)
        {
            _typeInfo = typeinfo;
        }

        public CultureInfo Culture
        {
            get { return _culture; }
            set { _culture = value; }
        }
    }
}
