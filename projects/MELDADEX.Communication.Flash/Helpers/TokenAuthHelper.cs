/*
 * Checks an HTTP request's store key against per-store keys read from the database.
 * GetStoreKeyDictionary builds the ID-to-key map from the Store table and decompresses keys where
 * needed. VerifyAccessToken reads the AuthStoreID header, looks up the expected key and compares
 * it with the AuthStoreKey header.
 */
using System.Collections.Generic;
using System.Data;

using Microsoft.AspNetCore.Http;

using MELDADEX.Framework.Helpers;

using _StringHelper = MELDADEX.Communication.Core.Helpers.DataStringHelper;

namespace MELDADEX.Communication.Flash.Helpers;

public class TokenAuthHelper
{
    /// <summary>
    /// Returns true when the store ID header is absent, the store is not in the map, or its key is
    /// empty. It returns false when the ID is not an integer or the keys differ. For example, ID
    /// "7" with key "abc" passes only if AuthStoreKey is "abc" or "Bearer abc".
    /// </summary>
    public static bool VerifyAccessToken(HttpContext context, Dictionary<int, string> storeKeys)
    {
        string storeID = (string)context.Request.Headers["AuthStoreID"];

        if ( string.IsNullOrEmpty(storeID) )
            return true;

        if ( false == int.TryParse(storeID, out int _storeID) )
            return false;

        if ( false == storeKeys.ContainsKey(_storeID) )
            return true;

        string storeKey = storeKeys[_storeID];

        if ( string.IsNullOrEmpty(storeKey) )
            return true;

        return storeKey == GetStoreKeyInRequestHeader(context);
    }

    /// <summary>
    /// A missing header yields an empty string, so it can never match the non-empty expected key
    /// the caller compares it with.
    /// </summary>
    private static string GetStoreKeyInRequestHeader(HttpContext context)
    {
        string storeKey = (string)context.Request.Headers["AuthStoreKey"];

        if ( string.IsNullOrEmpty(storeKey) )
            return string.Empty;

        // Replace removes every occurrence of "Bearer ", not only a leading one.
        return storeKey.Replace("Bearer ", string.Empty);
    }

    public static Dictionary<int, string> GetStoreKeyDictionary(string connectionString)
    {
        var query = @"
                        IF EXISTS (
                            SELECT 1 
                            FROM INFORMATION_SCHEMA.COLUMNS 
                            WHERE TABLE_NAME = 'Store' AND COLUMN_NAME = 'StoreKey'
                        )
                        SELECT 1
                        ELSE
                        SELECT 0";

        // The schema probe means a Store table without a StoreKey column yields an empty map. With
        // that map, every request passes except one with a non-numeric store ID.
        int exist = (int)DataHelpers.ExecuteScalar(connectionString, query);

        if ( exist == 0 )
            return new();

        var dictionary = new Dictionary<int, string>();

        using ( var connection = new System.Data.SqlClient.SqlConnection(connectionString) )
        using ( var command = new System.Data.SqlClient.SqlCommand(@"SELECT ID, StoreKey FROM [dbo].[Store]", connection) )
        {
            connection.Open();

            using ( var reader = command.ExecuteReader() )
            {
                while ( reader.Read() )
                {
                    var id = reader.GetInt32(0);

                    // NULL keys become empty strings, which VerifyAccessToken treats as requiring
                    // no key.
                    var storeKey = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);

                    if ( _StringHelper.IsCompressed(storeKey) )
                        storeKey = _StringHelper.Decompress(storeKey);

                    // Dictionary.Add throws if an ID appears twice.
                    dictionary.Add(id, storeKey);
                }
            }
        }

        return dictionary;
    }
}
