/*
 * Serializable pairing of an object type and a name. NameStaticString builds a StaticString from
 * Name on first access and returns the stored one afterwards.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;


    [Serializable]
    public struct DLCObject
    {
        public DLCObjectType Type;
        public String Name;

        private StaticString _nameStaticString;
        public StaticString NameStaticString
        {
            get
            {
                if (_nameStaticString == null)
                {
                    _nameStaticString = new StaticString(Name);
                }
                return _nameStaticString;
            }
        }
    }
