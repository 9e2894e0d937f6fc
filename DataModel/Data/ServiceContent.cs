/*
 * Nests two enums in an otherwise empty class: an alarm level of Low or High, and alarm states
 * running from New to Archived.
 */
using DataModel.Common;
using DataModel.Model;
using Newtonsoft.Json;

namespace DataModel.Data
{
    public class ServiceContent
    {
        public enum AlarmLevel
        {
            Low,
            High
        }

        public enum AlarmStateType
        {
            New,
            Read,
            Confirmed,
            Solved,
            Archived,

        }

    }

	
}
