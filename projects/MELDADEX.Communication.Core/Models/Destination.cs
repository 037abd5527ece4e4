/*
 * Models where a message is routed: one store, a list of stores, the global catalog, global
 * distribution, central or none. All of these are encoded in StoreID, using fixed negative
 * sentinels. FromString and ToString convert to and from text such as "gc", "*", "5" or "1, 2".
 * Contains decides whether one destination covers another destination or a store. Equality,
 * hashing and the comparison operators look only at StoreID. GCEntity optionally carries a
 * JSON-encoded GlobalCatalogEntity.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MELDADEX.Communication.Core.Helpers;
using System;
using System.Collections.Generic;

namespace MELDADEX.Communication.Core.Models
{
    [JsonConverter(typeof(DestinationJsonConverter))]
    public struct Destination
    {
        /// <summary>
        /// These read the const IDs below; a default Destination instead has StoreID 0 (central)
        /// with a null StoreList and a null GCEntity.
        /// </summary>
        public static Destination GlobalCatalog { get; private set; } = new Destination(gcStoreID);
        public static Destination Central { get; private set; } = new Destination(centralStoreID);
        public static Destination GlobalDistribution { get; private set; } = new Destination(globalDistributionStoreID);
        public static Destination None { get; private set; } = new Destination(storeGroupNoneID);

        const int gcStoreID = -1000;
        const int globalDistributionStoreID = -100;
        const int centralStoreID = 0;
        const int storeGroupStoreID = -10;
        const int storeGroupNoneID = -1;

        public Destination(int storeID)
        {
            this.StoreID = storeID;
            this.GCEntity = string.Empty;
            this.StoreList = new List<int>();
        }

        /// <summary>
        /// Any list, even one with a single store or none, yields a store group with StoreID -10;
        /// the sequence is copied into a new list.
        /// </summary>
        public Destination(IEnumerable<int> storesID)
        {
            this.StoreID = storeGroupStoreID;
            this.GCEntity = string.Empty;
            this.StoreList = new List<int>(storesID);
        }

        /// <summary>
        /// Copies of this struct share the same StoreList instance, so adding to one copy's list
        /// changes it for every copy.
        /// </summary>
        public int StoreID { get; set; }
        public List<int> StoreList { get; set; }

        public string GCEntity { get; set; }


        public static explicit operator Destination(int storeID)
        {
            return new Destination(storeID);
        }

        public static implicit operator int(Destination destination)
        {
            return destination.StoreID;
        }

        public static explicit operator Destination(string destination)
        {
            return Destination.FromString(destination);
        }

        public static implicit operator string(Destination destination)
        {
            return destination.ToString();
        }


        /// <summary>
        /// There is no Destination-to-Destination overload, so comparing two Destinations converts
        /// the right-hand one to int through the implicit operator and compares StoreIDs only.
        /// </summary>
        public static bool operator ==(Destination destination, int storeID)
        {
            return destination.StoreID == storeID;
        }

        public static bool operator !=(Destination destination, int storeID)
        {
            return destination.StoreID != storeID;
        }

        public static Destination FromString(string parameter)
        {
            // Null input throws NullReferenceException here; matching ignores case and surrounding
            // whitespace.
            parameter = parameter.ToLower().Trim();
            if (parameter == "gc")
            {
                return Destination.GlobalCatalog;
            }
            else if (parameter == "*")
            {
                return Destination.GlobalDistribution;
            }
            else
            {
                int tmp = 0;
                // A single number becomes the StoreID as is, so "-10" yields a store group with an
                // empty list.
                if (int.TryParse(parameter, out tmp))
                {
                    return new Destination(tmp);
                }

                string[] storesId = parameter.Split(',');

                if (storesId.Length > 0)
                {
                    List<int> validDestinations = new List<int>();

                    foreach (var storeId in storesId)
                    {
                        int id = 0;
                        // Entries that don't parse are dropped: "3, x, 7" gives a group of 3 and
                        // 7, and "3, x" gives a group holding only 3, not a single destination.
                        if (int.TryParse(storeId.Trim(), out id))
                        {
                            validDestinations.Add(id);
                        }
                    }

                    if (validDestinations.Count > 0)
                    {
                        return new Destination(validDestinations);
                    }
                }

                // Reached when no entry parses, for example "abc" or "x, y".
                throw new InvalidCastException($"\"{parameter}\" is not a valid Destination. Destination is not valid. It should be \"GC\", \"*\" or Store ID.");
            }
        }

        public GlobalCatalogEntity GetGlobalCatalogEntity()
        {
            if (string.IsNullOrWhiteSpace(this.GCEntity))
            {
                return GlobalCatalogEntity.Empty;
            }
            else
            {
                return JsonConvert.DeserializeObject<GlobalCatalogEntity>(this.GCEntity);
            }
        }

        /// <summary>
        /// Text that is not a valid GUID leaves GCEntity unchanged.
        /// </summary>
        public void SetGlobalCatalogEntity(string tableName, string syncGuid)
        {
            Guid sGuid;
            if (Guid.TryParse(syncGuid, out sGuid))
            {
                this.SetGlobalCatalogEntity(tableName, sGuid);
            }
        }

        /// <summary>
        /// Because Destination is a struct, call this on a variable and store the variable back;
        /// called on a property's value, it changes only a temporary copy.
        /// </summary>
        public void SetGlobalCatalogEntity(string tableName, Guid syncGuid)
        {
            GlobalCatalogEntity entity = new GlobalCatalogEntity()
            {
                TableName = tableName,
                SyncGuid = syncGuid
            };

            this.GCEntity = JsonConvert.SerializeObject(entity);
        }

        [JsonIgnore]
        public bool IsGlobalCatalog { get { return this.StoreID == gcStoreID; } }

        [JsonIgnore]
        public bool IsGlobalDistribution { get { return this.StoreID == globalDistributionStoreID; } }

        [JsonIgnore]
        public bool IsToCentral { get { return this.StoreID == centralStoreID; } }

        /// <summary>
        /// True for central (0) and for every real store ID, because all the sentinels are
        /// negative.
        /// </summary>
        [JsonIgnore]
        public bool IsSingleDestination { get { return this.StoreID >= 0; } }

        [JsonIgnore]
        public bool IsStoreGroup { get { return this.StoreID == storeGroupStoreID; } }

        public bool Contains(Destination destination)
        {
            // None counts as covered by any destination.
            if (destination == Destination.None)
            {
                return true;
            }

            if (this.IsGlobalDistribution)
            {
                return true;
            }

            // Matches on equal StoreID for single, central and global-catalog destinations; store
            // groups are excluded here because every group shares StoreID -10.
            if (destination == this && !this.IsStoreGroup)
            {
                return true;
            }

            if (this.IsStoreGroup)
            {
                if (destination.IsStoreGroup)
                {
                    // Group-in-group is a subset test: [1,2,3] contains [2,3] but not [2,4], and
                    // an empty inner group is always contained.
                    foreach (var item in destination.StoreList)
                    {
                        if (!this.StoreList.Contains(item))
                        {
                            return false;
                        }
                    }

                    return true;
                }
                else
                {
                    // A non-group destination is contained when its StoreID is in this group's
                    // list.
                    return this.StoreList.Contains(destination.StoreID);
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the Destination overload, the global catalog contains no store ID at all, while
        /// global distribution contains every one.
        /// </summary>
        public bool Contains(int storeId)
        {
            if (IsGlobalDistribution)
            {
                return true;
            }

            if (IsGlobalCatalog)
            {
                return false;
            }

            if (this.IsStoreGroup)
            {
                if (this.StoreList.Contains(storeId))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (this.StoreID == storeId)
                    return true;
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Also equal to a boxed int with the same StoreID; store groups with different lists
        /// compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Destination)
            {
                return StoreID == ((Destination)obj).StoreID;
            }
            else if (obj is int)
            {
                return StoreID == ((int)obj);
            }
            return false;
        }

        public override string ToString()
        {
            switch (this.StoreID)
            {
                case gcStoreID:
                    return "gc";
                case globalDistributionStoreID:
                    return "*";
                case storeGroupStoreID:
                    // Joined with ", ", which FromString splits and trims back into the same list.
                    return string.Join<int>(", ", this.StoreList) ?? "";
                case storeGroupNoneID:
                    return "None Store Group definition";
                case centralStoreID:
                    return "0";
                default:
                    return $"{StoreID}";
            }
        }

        public override int GetHashCode()
        {
            return StoreID.GetHashCode();
        }
    }

    internal class DestinationDictonary
    {
    }

    /// <summary>
    /// Identifies a global-catalog row by table name and sync GUID; it is stored as JSON in
    /// Destination.GCEntity.
    /// </summary>
    public struct GlobalCatalogEntity
    {
        static GlobalCatalogEntity empty = new GlobalCatalogEntity()
        {
            TableName = string.Empty,
            SyncGuid = Guid.Empty
        };

        public static GlobalCatalogEntity Empty { get { return empty; } }

        public Guid SyncGuid { get; set; }
        public string TableName { get; set; }

        public bool IsEmpty()
        {
            // Empty if either part is missing, so a table name paired with Guid.Empty still counts
            // as empty.
            return string.IsNullOrEmpty(this.TableName) || this.SyncGuid == Guid.Empty;
        }
    }
}
