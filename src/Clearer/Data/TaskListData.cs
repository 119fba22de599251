using System.Collections.Generic;
using System.Runtime.Serialization;
using Clearer;

namespace Clearer.Data
{
    [DataContract]
    public class TaskListData
    {
        [DataMember]
        public string title
        {
            get;
            set;
        }

        [DataMember]
        public List<TaskData> taskDataList
        {
            get;
            set;
        }

        /// <summary>
        /// The list's colour as Color.ToString() writes it, "#AARRGGBB".
        /// </summary>
        [DataMember]
        public string colour
        {
            get;
            set;
        }

        /// <summary>
        /// From 0 to 1.
        /// </summary>
        [DataMember]
        public double opacity
        {
            get;
            set;
        }

        /// <summary>
        /// The background photo's file in isolated storage, or "" for none.
        /// </summary>
        [DataMember]
        public string imgFilename
        {
            get;
            set;
        }

        [DataMember]
        public bool isColourBkgrd
        {
            get;
            set;
        }

        [DataMember]
        public bool isUsingGradient
        {
            get;
            set;
        }

        /// <summary>
        /// A new list has no tasks and the task view's own defaults: blue, opaque, a colour
        /// background with the gradient and no photo.
        /// </summary>
        public TaskListData()
        {
            title = "";
            taskDataList = new List<TaskData>();
            colour = "#FF0000FF";
            opacity = 1.0;
            imgFilename = "";
            isColourBkgrd = true;
            isUsingGradient = true;
        }
    }
}
