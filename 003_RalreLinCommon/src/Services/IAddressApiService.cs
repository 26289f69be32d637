/*
 * Contract pairing a status call that returns an ApiDefinition with a filtered entry search.
 */
using System.Collections.Generic;
using RalreLin.Services.Contracts;

namespace RalreLin.Common.Services
{
    public interface IAddressApiService
    {
        ApiDefinition GetStatus(string url);

        List<Entry> Search(ApiDefinition apiDefinition, EntryFilter filter);
    }
}
