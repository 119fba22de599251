using System.Runtime.Serialization;
using Clearer;

namespace Clearer.Data
{
    [DataContract]
    public class SettingsData
    {
        [DataMember]
        public bool isFirstTimeUser
        {
            get;
            set;
        }

        /// <summary>
        /// A new user is shown the tutorial once.
        /// </summary>
        public SettingsData()
        {
            isFirstTimeUser = true;
        }
    }
}
