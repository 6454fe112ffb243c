// Part of the server stand-in: what data.json holds (settings, channels, videos) and what the
// service keeps in memory (users, orders).
using System.Collections.Generic;

namespace Dalrero.Server
{
    public sealed class Catalog
    {
        public CatalogSettings Settings { get; set; }
        public List<ChannelData> Channels { get; set; }
        public List<VideoData> Videos { get; set; }
    }

    public sealed class CatalogSettings
    {
        public bool ShowPF { get; set; }
    }

    public sealed class ChannelData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Owner { get; set; }
        public bool CanSubscribe { get; set; }
        public int SubscriptionCost { get; set; }
    }

    public sealed class VideoData
    {
        public int Id { get; set; }
        public int Channel { get; set; }
        public string Category { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Date { get; set; }
        public int Duration { get; set; }
        public string Thumbnail { get; set; }
        public bool Live { get; set; }
        public bool OnDemand { get; set; }
        public string LiveTime { get; set; }
        public int Cost { get; set; }
        public string LiveLink { get; set; }
        public string DemandLink { get; set; }
        public string HdLink { get; set; }
        public string TeaserLink { get; set; }
        public string DownloadLink { get; set; }
        public int DownloadCost { get; set; }
        public bool Featured { get; set; }
    }

    public sealed class User
    {
        public int Id;
        public string Name, Surname, Email, Phone, UserName, PassHash, Gender;
        public int Type;
        public int Credits;
        public readonly HashSet<int> Bought = new HashSet<int>();
        public readonly HashSet<int> Subscriptions = new HashSet<int>();
        public readonly HashSet<int> Watched = new HashSet<int>();
    }

    public sealed class Order
    {
        public string Number;
        public int UserId, Credits, Amount, ChannelId;
    }
}
