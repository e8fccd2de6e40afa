/*
 * Returns, to anonymous POST callers, the regions stored under one country: rows of the Lists
 * table named 'Region' whose ParentId is the country id, ordered by Text and sent as a JSON
 * string.
 */
using DotNetNuke.Data;
using DotNetNuke.Web.Api;
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Domain;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using System.Net.Http.Headers;

namespace ZalneLix.UDM_Pro.Services
{
    public partial class ZalneLixUDMProController : DnnApiController
    {

        [HttpPost]
        [AllowAnonymous]

        public HttpResponseMessage GetStatesByCountry(RequestInfo request)
        {
            List<CountryRegionResponse> _regionList = new List<CountryRegionResponse>();

            // A zero or negative id skips the query, so the reply is an empty JSON array.
            if (request.CountryId > 0)
            {

                using (IDataContext ctx = DataContext.Instance())
                {
                    // The country id is bound as parameter @0 rather than joined into the SQL
                    // text.
                    _regionList = ctx.ExecuteQuery<CountryRegionResponse>(CommandType.Text, "select * from {databaseOwner}{objectQualifier}Lists  where ListName='Region' and ParentId=@0 order by Text", request.CountryId.ToString()).ToList();
                }
            }

            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(_regionList));

        }



    }
}
