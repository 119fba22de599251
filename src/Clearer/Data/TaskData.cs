/*
 * Holds one task's text and completion flag as a serializable data contract; a new instance starts
 * empty and not completed.
 */
using System.Runtime.Serialization;
using Clearer;

namespace Clearer.Data
{
    [DataContract]
    public class TaskData
    {
        [DataMember]
        public string content
        {
            get;
            set;
        }

        [DataMember]
        public bool isCompleted
        {
            get;
            set;
        }

        public TaskData()
        {
            content = "";
            isCompleted = false;
        }
    }
}
