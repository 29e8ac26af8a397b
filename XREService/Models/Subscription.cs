/*
 * Models change subscriptions. A Subscription has an optional expiry and filters that match a
 * resource type, an event and key path patterns. SubscriptionChange pairs a SubscriptionId with a
 * ChangeId, which links many subscriptions to many Change records.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace XREService.Models
{
  public class Subscription
  {
    public Guid SubscriptionId { get; set; }
    public DateTime? Expiry { get; set; }
    public ICollection<SubscriptionFilter> Filters { get; set; }

    /// <summary>
    /// Hidden from JSON so that serialized subscriptions leave out the linking records.
    /// </summary>
    [JsonIgnore]
    public ICollection<SubscriptionChange> SubscriptionChanges { get; set; }
  }

  public class SubscriptionFilter
  {
    [JsonIgnore]
    public Guid SubscriptionFilterId { get; set; }
    [JsonIgnore]
    public Guid SubscriptionId { get; set; }
    public ResourceType Resource { get; set; }
    public ChangeEvent Event { get; set; }
    public ICollection<string> KeyPathPatterns { get; set; }
  }

  public class Change
  {
    public long ChangeId { get; set; }
    /// <summary>
    /// Hidden from JSON, which also keeps serialization from following the link back to
    /// Subscription.
    /// </summary>
    [JsonIgnore]
    public ICollection<SubscriptionChange> SubscriptionChanges { get; set; }
    public ResourceType Resource { get; set; }
    public ChangeEvent Event { get; set; }
    public DateTime DataTime { get; set; }
    public Guid? Id { get; set; }
    public string KeyPath { get; set; }
    public string Value { get; set; }
  }

  /// <summary>
  /// Holds both ids and both navigations, one entry for each subscription and change pair.
  /// </summary>
  public class SubscriptionChange
  {
    public Guid SubscriptionId { get; set; }
    public Subscription Subscription { get; set; }
    public long ChangeId { get; set; }
    public Change Change { get; set; }
  }
}
