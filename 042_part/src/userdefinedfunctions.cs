/*
 * Two SQL Server CLR functions. One looks up a product's integer id by its GUID text over the
 * in-process context connection. The other turns IPv4 addresses into 32-bit unsigned numbers and
 * reports 1 if any address in a comma-separated list falls inside an inclusive from–to range, else
 * 0.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Net;
using System.Collections.Generic;
using Microsoft.SqlServer.Server;

public class UserDefinedFunctions
{
    [Microsoft.SqlServer.Server.SqlFunction(DataAccess = DataAccessKind.Read)]
    public static SqlInt32 GetProductIdFromProductGuid(SqlString productGuid)
    {
        using (SqlConnection con = new SqlConnection("context connection=true"))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandTimeout = 60;
            cmd.Connection = con;


            cmd.CommandText = "SELECT productId FROM tbl_Products WHERE ProductGuid=@productGuid";
            cmd.Parameters.AddWithValue("@productGuid", productGuid.ToString());


            con.Open();
            // When no row matches, ExecuteScalar returns null, which Convert.ToInt32 turns into 0.
            SqlInt32 productId = (SqlInt32)Convert.ToInt32(cmd.ExecuteScalar());
            con.Close();
            return productId;
        }
    }

    [Microsoft.SqlServer.Server.SqlFunction(DataAccess = DataAccessKind.None)]
    public static SqlInt32 IsInRange(SqlString ipAddresses, SqlString ipFrom, SqlString ipTo)
    {
        using (SqlConnection con = new SqlConnection("context connection=true"))
        {
            //convert the from and to ip address
            byte[] ipFromBytes = IPAddress.Parse(ipFrom.ToString()).GetAddressBytes();
            byte[] ipToBytes = IPAddress.Parse(ipTo.ToString()).GetAddressBytes();

            //calculate the from and to
            uint fromBaseLong = (uint)ipFromBytes[0] << 24;
            fromBaseLong += (uint)ipFromBytes[1] << 16;
            fromBaseLong += (uint)ipFromBytes[2] << 8;
            fromBaseLong += ipFromBytes[3];

            uint toBaseLong = (uint)ipToBytes[0] << 24;
            toBaseLong += (uint)ipToBytes[1] << 16;
            toBaseLong += (uint)ipToBytes[2] << 8;
            toBaseLong += ipToBytes[3];

            // The list is split on commas only, and each piece must parse as an address on its
            // own.
            List<string> ipsToCheck = new List<string>(ipAddresses.ToString().Split(','));
            foreach (string ipAddress in ipsToCheck)
            {
                //convert the actual ip formatting into an int
                byte[] ipAddressBytes = IPAddress.Parse(ipAddress).GetAddressBytes();
                uint longIpAddress = (uint)ipAddressBytes[0] << 24;
                longIpAddress += (uint)ipAddressBytes[1] << 16;
                longIpAddress += (uint)ipAddressBytes[2] << 8;
                longIpAddress += ipAddressBytes[3];

                //check if the ip is between the min and max range of allowed ip addresses
                if (longIpAddress >= fromBaseLong && longIpAddress <= toBaseLong)
                {
                    SqlBoolean retVal = SqlBoolean.True;
                    // Returns 1 at the first match, so later entries are not parsed.
                    return retVal.ByteValue;
                }
            }
            SqlBoolean retVal2 = SqlBoolean.False;
            return retVal2.ByteValue;


        }
    }
}
