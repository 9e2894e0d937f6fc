/*
 * A user account with a name, password data, permitted station IDs, role names and a numeric ID.
 * Only the name, station, role and ID fields are data members, so password data stays out of
 * data-contract serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using DataModel.Common;

namespace DataModel.Model
{
    [DataContract]
    public class User : Base
    {
        [DataMember]
        public string Name { get; set; }

        public string Password { get; set; }

        public int PasswordHash { get; set; }

        [DataMember]
        public List<Guid> Stations { get; set; }

        [DataMember]
        public List<string> Roles { get; set; }

        [DataMember]
        public int UserID { get; set; }

        public User()
            : base()
        {
            Stations = new List<Guid>();
            Roles = new List<string>();
        }

        /// <summary>
        /// List.Contains uses default string equality, so role names match case-sensitively.
        /// </summary>
        public bool IsInRole(string role)
        {
            return Roles.Contains(role);
        }

        public override string ToString()
        {
            return base.ToString() + " " + Name;
        }

        /// <summary>
        /// Compares the hash rather than the plain Password. Stations and Roles go through
        /// SequenceEqualsIgnoreOrder, while the scalar fields must match exactly.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is User)
            {
                var a = obj as User;
                return Stations.SequenceEqualsIgnoreOrder(a.Stations) &&
                    Equals(Name, a.Name) &&
                    PasswordHash.Equals(a.PasswordHash) &&
                    Roles.SequenceEqualsIgnoreOrder(a.Roles) &&
                    UserID.Equals(a.UserID);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Hashes UserID, which Equals also requires to match.
        /// </summary>
        public override int GetHashCode()
        {
            return UserID.GetHashCode();
        }
    }
}
