/*
 * Holds a message string plus optional string, int and float payloads, all set once in the
 * constructor and exposed only through read-only properties.
 */
namespace CallaRen {
    public class GlobalMessage {
        private string mMessage;
        private string mData;
        private int mValue;
        private float mFloatData;
        public string Message {
            get {
                return mMessage;
            }
        }
        public string Data {
            get {
                return mData;
            }
        }
        public int Value {
            get {
                return mValue;
            }
        }
        public float FloatData {
            get {
                return mFloatData;
            }
        }
        /// <summary>
        /// Omitted arguments leave Data null and Value and FloatData zero, so a receiver cannot
        /// tell an omitted value from an explicit zero.
        /// </summary>
        public GlobalMessage(string message, string data = null, int value=0, float floatdata=0) {
            mMessage = message;
            mData = data;
            mValue = value;
            mFloatData = floatdata;
        }
    }
}
