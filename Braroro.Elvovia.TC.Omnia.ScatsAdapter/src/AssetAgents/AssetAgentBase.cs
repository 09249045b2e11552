/*
 * Turns a site graphics response into asset-manager requests. A derived class's GetAssets returns
 * the assets to add and fills omniaAssets and updAssets. Send then publishes up to three requests
 * to the asset manager topic: Delete, then Update, then Add. The sendAssets dictionary is shared
 * by Send and Remove, and both use theLock, so GetAssets never sees it change during a call.
 * Failures in Send are logged as warnings and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.PubSub;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents
{
    public abstract class AssetAgentBase : IAssetAgent
    {
        protected IMessageBroker messageBroker;
        protected IScatsAdapterConfig config;
        protected IStatusMap statusMap;
        protected IAssetCache assetCache;
        /// <summary>
        /// Keyed by asset external id and handed to GetAssets on every Send. Remove shrinks it
        /// under the same lock, and this class never reads its int values.
        /// </summary>
        readonly Dictionary<string, int> sendAssets;
        readonly object theLock;

        /// <summary>
        /// Written by GetAssets as side results and read by Send right after it returns, still
        /// inside the lock.
        /// </summary>
        protected List<Asset> omniaAssets = null;
        protected List<Asset> updAssets = null;

        /// <summary>
        /// The returned list must be non-null, since Send calls Any() on it unchecked. A null
        /// result lands in the catch block as a warning.
        /// </summary>
        protected abstract List<Asset> GetAssets(SiteGraphicsResponse response, Dictionary<string,int> sendAssets);

        protected AssetAgentBase(IMessageBroker messageBroker, IStatusMap statusMap, IScatsAdapterConfig config, IAssetCache assetCache)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.assetCache = assetCache ?? throw new ArgumentNullException(nameof(assetCache));

            sendAssets = new Dictionary<string, int>();
            theLock = new object();
        }

        public void Send(SiteGraphicsResponse response)
        {
            try
            {
                lock(theLock)
                {
                    // Must run first: it sets omniaAssets and updAssets for this response, which
                    // the delete and update steps below read. Cleared first, so a response that
                    // GetAssets leaves early does not delete the previous site's assets again.
                    omniaAssets = null;
                    List<Asset> addAssets = GetAssets(response, sendAssets);

                    // Checking Any() also keeps omniaAssets[0] below from indexing an empty list.
                    if (omniaAssets != null && omniaAssets.Any())
                    {
                        if (config.DeleteAnagraphic)
                        {
                            foreach (var a in omniaAssets)
                            {
                                // Null descriptions become empty strings before the delete request
                                // is built. This changes the same Asset objects GetAssets
                                // produced.
                                if (a.Description == null)
                                {
                                    a.Description = "";
                                }
                            }

                            // For two assets of type T with uids 7 and 9 on site 12, this reads
                            // "Delete assets 2 Ts for site 12 7,9". The type comes from the first
                            // asset only.
                            string s = $"Delete assets {omniaAssets.Count} {omniaAssets[0].Type}s for site {response.SiteId} {String.Join(",", omniaAssets.Select(a => a.Uid)) }";

                            // A LogSite of -1 logs every site at Info. Any other value raises only
                            // the matching site to Info and leaves the rest at Debug.
                            if (config.LogSite == -1 || config.LogSite == response.SiteId)
                                Logger.Info($"{s}");
                            else
                                Logger.Debug($"{s}");

                            messageBroker.Send(config.MessageBrokerTopicSendToAssetManager, new Request()
                            {
                                Uid = UidGenerator.New,
                                Type = RequestType.Delete,
                                Content = new AssetCollection(omniaAssets)
                            });
                            ScatsAdapter.LogAssets("DEL", omniaAssets);
                        }
                        else
                        {
                            // With DeleteAnagraphic off, the delete list is only logged and no
                            // request is sent.
                            ScatsAdapter.LogAssets("would delete", omniaAssets);
                        }
                    }

                    if (updAssets != null && updAssets.Any())
                    {
                        string s = $"Update {updAssets.Count} {updAssets[0].Type}s for site \"{response.SiteId}\"";

                        if (config.LogSite == -1 || config.LogSite == response.SiteId)
                            Logger.Info($"{s}");
                        else
                            Logger.Debug($"{s}");

                        Request rq = new Request()
                        {
                            Uid = UidGenerator.New,
                            Type = RequestType.Update,
                            Content = new AssetCollection(updAssets)
                        };

                        messageBroker.Send(config.MessageBrokerTopicSendToAssetManager, rq);

                        ScatsAdapter.LogAssets("UPD", updAssets);
                    }

                    // Each kind goes out as its own request with a fresh Uid, so a response can
                    // produce a Delete, an Update and an Add in that order.
                    if (addAssets.Any())
                    {
                        string s = $"Add {addAssets.Count} {addAssets[0].Type}s for site \"{response.SiteId}\"";

                        if (config.LogSite == -1 || config.LogSite == response.SiteId)
                            Logger.Info($"{s}");
                        else
                            Logger.Debug($"{s}");

                        messageBroker.Send(config.MessageBrokerTopicSendToAssetManager, new Request()
                        {
                            Uid = UidGenerator.New,
                            Type = RequestType.Add,
                            Content = new AssetCollection(addAssets)
                        });
                        ScatsAdapter.LogAssets("ADD", addAssets);
                    }
                }
            }
            catch(Exception e)
            {
                // Requests sent before the failure are not undone, and the caller never sees the
                // exception.
                Logger.Warn($"Send response of site \"{response.SiteId}\" failed:{e.Message}", e);
            }
        }

        /// <summary>
        /// Returns true only when the external id was present and removed. A missing id returns
        /// false and leaves the dictionary unchanged.
        /// </summary>
        public bool Remove(Asset asset)
        {
            lock (theLock)
            {
                if (sendAssets != null && sendAssets.ContainsKey(asset.ExternalId))
                {
                    return sendAssets.Remove(asset.ExternalId);
                }
            }
            return false;
        }
    }
}
