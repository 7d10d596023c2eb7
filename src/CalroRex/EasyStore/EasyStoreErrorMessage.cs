/*
 * Error payload parsed from native JSON, with a numeric code and description text.
 */
using System;

namespace CalroRex.EasyStore
{
    [Serializable]
    public class EasyStoreErrorMessage
    {
        public int errorCode;
        public string errorDescription;
    }
}
