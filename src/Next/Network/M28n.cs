/*
 * Finds game servers and ranks regions by how quickly their servers answer. FindServer fetches a
 * JSON map from region name to Region from the matchmaking HTTP service and hands it to a
 * callback, or null on failure. FindServerPreference builds on it: with two or more regions it
 * asks FindRegionPreference to rank them, then maps that ranking back to the Region entries.
 * FindRegionPreference opens one websocket per region listed by the latency endpoint and counts
 * echoed probe bytes. It reports the regions sorted by that count when one reaches 10, or after 5
 * seconds.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using BestHTTP.WebSocket;
using fastJSON;
using UniRx;
using UnityEngine;

namespace Next.Network
{
    public class M28n
    {
        public static string BASE_URL = "https://api.matchmaking.example";

        public static void FindServer(string endpoint, Action<Dictionary<string, Region>> cb)
        {
            // The endpoint name is inserted as-is into the path, so "latency" gives BASE_URL +
            // "/endpoint/latency/findEach/".
            var path = BASE_URL + "/endpoint/" + endpoint + "/findEach/";
            var request = new HTTPRequest(new Uri(path), OnResp);
            request.Send();

            // Local function used as the response callback. A null response and a body that parses
            // to null both give cb(null); otherwise cb gets the servers map, which may be empty.
            void OnResp(HTTPRequest req, HTTPResponse resp)
            {
                if (resp == null)
                {
                    cb(null);
                    return;
                }
                var body = resp.DataAsText;
                var json = JSON.ToObject<EndPoints>(body);
                if(json == null){
                    cb(null);
                    return;
                }
                cb(json.servers);
            }
        }

        public static void FindServerPreference(string endpoint, Action<List<Region>> cb)
        {
            FindServer(endpoint, (Dictionary<string, Region> servers) => {
                if(servers == null){
                    cb(null);
                    return;
                }
                var result = new List<Region>();
                var regions = new List<string>();
                // Region names come from this endpoint's keys, so the ranking can contain at most
                // these regions.
                regions.AddRange(servers.Keys);
                if(regions.Count == 0){
                    cb(null);
                    return;
                }
                // A single region needs no latency test and is returned directly.
                if(regions.Count == 1){
                    result.Add(servers[regions[0]]);
                    cb(result);
                    return;
                }

                FindRegionPreference(regions, (List<RegionPoints> rps) => {
                    if(rps == null){
                        cb(null);
                        return;
                    }
                    // Each ranked entry is looked up by name in this endpoint's map. Regions
                    // missing from the latency list never appear in rps and are dropped. For
                    // example, probe counts B 10, A 7 and C 3 give [B, A, C].
                    result = rps.ConvertAll<Region>((rp) => {
                        return servers[rp.name];
                    });
                    cb(result);
                });
            });
        }

        /// <summary>
        /// Ranks regions by how many one-byte echo round trips each region's server completes, most
        /// points first. Regions missing from the latency endpoint's map get no socket and are left
        /// out of the result.
        /// </summary>
        public static void FindRegionPreference(List<string> regions, Action<List<RegionPoints>> cb)
        {
            Action done;
            // Cap on the whole test: 5000 ms, turned below into 5000 * 10000 = 50,000,000 TimeSpan
            // ticks.
            int testStateMs = 5000;

            var result = new Dictionary<string, RegionPoints>();
            var wss = new List<WebSocket>();

            // Ends the test. It first replaces itself with an empty action, so later calls from
            // the timer or another socket do nothing. It then detaches the socket handlers, closes
            // every socket and reports regions sorted by points.
            done = () => {
                done = () => { };
                foreach (var ws in wss)
                {
                    ws.OnOpen = null;
                    ws.OnBinary = null;
                    ws.OnError = null;
                    ws.Close();
                }
                var list = new List<RegionPoints>();
                list.AddRange(result.Values);
                // Descending order because p2 is subtracted first, so 10 points sorts before 7.
                list.Sort((p1, p2) => p2.points - p1.points);
                cb(list);
            };

            // If no region reaches 10 points in time, the timer ends the test with the partial
            // counts. With no sockets opened at all, this yields an empty list.
            var op = Observable.Timer(new TimeSpan(testStateMs * TimeSpan.TicksPerMillisecond)).Subscribe(x => {
                done();
            });

            FindServer("latency", (servers) => {
                // If the latency lookup fails, cb gets null and the timer is stopped, so cb is
                // not called again.
                if(servers == null){
                    op.Dispose();
                    cb(null);
                    return;
                }
                foreach (var region in regions)
                {
                    if (!servers.ContainsKey(region))
                        continue;
                    var server = servers[region];
                    result.Add(region, new RegionPoints(region, server));
                    var url = "ws://" + server.ipv4;
                    var ws = new WebSocket(new Uri(url));
                    wss.Add(ws);
                    // Captured by the handlers below so that each one updates only its own
                    // region's entry.
                    var tempRegion = region;
                    ws.OnOpen += (WebSocket socket) =>
                    {
                        // The probe is one zero byte; the binary handler only counts replies whose
                        // first byte is 0.
                        var data = new byte[1];
                        socket.Send(data);
                    };
                    ws.OnBinary += (WebSocket socket, byte[] data) =>
                    {
                        if (data.Length < 1)
                            return;
                        if (data[0] == 0)
                        {
                            // Each echoed zero byte is one point. The tenth point ends the test
                            // for all regions and stops the timer; otherwise the same data is sent
                            // back for another round trip.
                            result[tempRegion].points += 1;
                            if (result[tempRegion].points >= 10)
                            {
                                done();
                                op.Dispose();
                            }
                            else
                            {
                                ws.Send(data);
                            }
                        }
                    };
                    ws.OnError += (WebSocket socket, Exception ex) =>
                    {
                        // Errors are only logged: the region keeps its points so far, and the
                        // timer still ends the test.
                        Debug.LogException(ex);
                    };
                    ws.Open();
                }
            });
        }
    }
}
