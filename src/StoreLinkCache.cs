using System.Collections.Generic;

using MELDADEX.APP.DB;
using MELDADEX.Fashion.DB;

/// <summary>
/// Optimized implementation of doHQItemLink.GetHQIDfromStore or doHQItemLink.GetStoreIDfromHQ.
/// Allows tool to exercise the mapping rules but avoid database queries.
/// </summary>
internal class StoreLinkCache
{
    /// <summary>
    /// Cache per mapping code, from a given ID to its linked ID. Zero results are stored too, so a
    /// missing link is queried only once.
    /// </summary>
    private Dictionary<string, Dictionary<int, int>> links;
    private Dictionary<string, object> loadedCodes;
    private SqlDatabaseScope scope;
    private bool fromStore;

    public StoreLinkCache(SqlDatabaseScope scope, bool fromStore)
    {
        links = new Dictionary<string, Dictionary<int, int>>();
        loadedCodes = new Dictionary<string, object>();

        this.scope = scope;
        this.fromStore = fromStore;
    }

    /// <summary>
    /// Get the ID of the corresponding HQ or Store object.
    /// </summary>
    /// <param name="text">Mapping code</param>
    /// <param name="id">ID of a HQ or Store object</param>
    /// <returns>ID of the mapping object, or 0, if there is no mapping</returns>
    public int GetLinkedId(string text, int id)
    {
        // An empty code or a zero ID returns 0 with no query and nothing cached.
        if(string.IsNullOrEmpty(text) || id == 0)
            return 0;

        Dictionary<int, int> dictionary;
        
        if(!links.TryGetValue(text, out dictionary))
        {
            dictionary = new Dictionary<int, int>();
            links[text] = dictionary;
        }

        int linkedId;
        
        // Once a code has been preloaded, an ID missing from its dictionary means no mapping. The
        // failed TryGetValue leaves linkedId at 0, and that is returned without a query.
        if(!dictionary.TryGetValue(id, out linkedId) && !loadedCodes.ContainsKey(text))
        {
            if(fromStore)
                linkedId = doHQItemLink.GetHQIDfromStore(scope, text, id);
            else
                linkedId = doHQItemLink.GetStoreIDfromHQ(scope, text, id);

            dictionary[id] = linkedId;
        }
        
        return linkedId;
    }

    /// <summary>
    /// Select all mappings within a specific mapping code.
    /// </summary>
    /// <param name="text">Mapping code</param>
    public void PreloadLinks(string text)
    {
        if(string.IsNullOrEmpty(text))
            return;

        var allHQs = doHQItemLink.SelectHQLink(scope, text);
        Dictionary<int, int> dictionary;

        if(!links.TryGetValue(text, out dictionary))
        {
            // Manufacture an empty dictionary only when there is none.
            dictionary = new Dictionary<int, int>();
            links[text] = dictionary;
        }
        else
            // Flush its cache.
            dictionary.Clear();

        // Mark the code as fully loaded.
        loadedCodes[text] = null;

        if(allHQs == null)
            return;

        foreach(var hql in allHQs)
        {
            // From store, the key is the store ID. Otherwise the key is HQID, and rows with HQID 0
            // are skipped because 0 is the "no mapping" result.
            if(fromStore)
                dictionary[hql.ID] = hql.HQID;
            else
                if(hql.HQID != 0)
                    dictionary[hql.HQID] = hql.ID;
        }
    }
}
