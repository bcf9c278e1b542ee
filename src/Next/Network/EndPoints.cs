/*
 * Plain data holders for servers: a region with an id and IPv4 and IPv6 addresses, a named
 * per-region point tally that starts at zero, and regions keyed by string.
 */
using System.Collections.Generic;

namespace Next.Network
{
    public class Region
    {
        public string id;
        public string ipv4;
        public string ipv6;
    }

    public class RegionPoints {
        public string name;
        public Region region;
        public int points;

        public RegionPoints() {
            this.points = 0;
        }

        public RegionPoints(string name, Region region) {
            this.name = name;
            this.region = region;
            this.points = 0;
        }
    }

    public class EndPoints
    {
        public Dictionary<string, Region> servers;
    }
}
