/*
 * Exposes an ASMX web service with two operations. One returns the server's clock. The other asks
 * the database for a new session key through a stored procedure, stores each submitted UPC under
 * that key, and returns the key. Both database steps share one connection, and any exception is
 * returned inside the response status rather than raised to the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;
using NLog;
using CydeRex.Dw.Biz;
using CydeRex.Dw.Services.Schema;

namespace CydeRex.Dw.Services
{
    public class Dw : System.Web.Services.WebService
    {
        [WebMethod]
        public DateTime GetServerTime()
        {
            // Local server time, not UTC, so callers get the server's time zone and
            // daylight-saving offset.
            return DateTime.Now;
        }

        [WebMethod]
        public CreateSessionProductListResponse CreateSessionProductList(CreateSessionProductListRequest createSessionProductListRequest)
        {
            CreateSessionProductListResponse response = new CreateSessionProductListResponse();
            response.Status = new ResponseStatus();

            try
            {
                using (SqlConnection dwDbConn = Utils.NewConnection())
                {
                    //
                    // Create the new session_key
                    //

                    string sessionKey;
                    string query = "CreateSessionKey";
                    SqlCommand cmd = new SqlCommand(query, dwDbConn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The reader is disposed before the inserts below because an ADO.NET
                    // connection allows one open data reader at a time unless multiple active
                    // result sets are enabled.
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (!reader.Read())
                        {
                            _log.Error("stored proc CreateSessionKey did not return any data");
                            response.Status.Successful = false;
                            // No row means no key, so nothing is inserted and the response reports
                            // failure with no ErrorMessage.
                            return response;
                        }
                        sessionKey = reader.GetString(0);
                    }

                    //
                    // Save the list of products
                    //   
                    query = "insert into product_list (session_key, upc) values (@sessionKey, @upc)";
                    // One command is built with both parameters and reused, and the loop only
                    // swaps the @upc value, so each UPC becomes one row under the same key. An
                    // empty array inserts nothing and still succeeds, while a null array throws
                    // and ends in the catch.
                    cmd = new SqlCommand(query);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@sessionKey", sessionKey);
                    cmd.Parameters.AddWithValue("@upc", "");
                    cmd.Connection = dwDbConn;
                    for (int i = 0; i < createSessionProductListRequest.upc.Length; i += 1)
                    {
                        cmd.Parameters["@upc"].Value = createSessionProductListRequest.upc[i];
                        cmd.ExecuteNonQuery();
                    }

                    //
                    // Save the session key to the response
                    //

                    response.SessionKey = sessionKey;
                }

                response.Status.Successful = true;
                return response;
            }
            catch (Exception ex)
            {
                // Rows inserted before a failing insert stay in the table, and the response
                // carries the exception message but no session key.
                response.Status.Successful = false;
                response.Status.ErrorMessage = ex.Message;
                return response;
            }
        }

        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
    }
}
