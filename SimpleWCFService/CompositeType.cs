/*
 * Declares a data contract with a flag and a text value that the service receives, may change and
 * sends back.
 */
namespace SimpleWCFService
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class CompositeType
    {
        /// <summary>
        /// Both fields start with these values when the object is created with new.
        /// </summary>
        private bool boolValue = true;
        private string stringValue = "Hello ";

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool BoolValue
        {
            get { return boolValue; }
            set { boolValue = value; }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StringValue
        {
            get { return stringValue; }
            set { stringValue = value; }
        }
    }
}
