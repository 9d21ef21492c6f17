/*
 * Combines the panel topology stored under two paths of a settings document, the execution path
 * and the scan path, into one validated JSON object. Compose reads deep clones of both objects,
 * copies the topology fields from the execution object over the scan object, rejects any
 * conflicting values, and then checks the result with ValidateTopology and ValidateOwner. Topology
 * returns only the topology fields. MergeForSave and NormalizeForSave rewrite a document so that
 * the topology fields sit under the execution path and are removed from the scan path. Every field
 * lookup ignores case.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.Settings.Models;

/// <summary>
///  Resolves per-panel execution topology and scanner orientation from their split
///  persisted paths without copying scan parameters into execution settings.
/// </summary>
public static class PanelSettings
{
    /// <summary>
    /// Dotted paths that are resolved with SelectToken against the root of a settings document.
    /// </summary>
    public const string ExecutionPath = "app-testExecutive.panelExecution";
    public const string ScanPath = "app-testExecutive.barcode.panelScanSettings";
    /// <summary>
    /// Upper bound for unitCount, inclusive.
    /// </summary>
    public const int MaximumUnitCount = 1024;

    private const string VersionField = "version";
    private const string UnitCountField = "unitCount";
    private const string StartingUnitIndexField = "startingUnitIndex";
    private const string RequiredPortionsField = "requiredPortions";
    private const string AssignmentsField = "assignments";
    private const string UnitIndexField = "unitIndex";
    private const string NestField = "nest";
    private const string PortionField = "portion";
    private const string ApplicationNode = "app-testExecutive";
    private const string ExecutionNode = "panelExecution";
    /// <summary>
    /// Only these five fields move between the two trees. Any other field in either object stays
    /// where it is.
    /// </summary>
    private static readonly string[] TopologyFields =
        [VersionField, UnitCountField, StartingUnitIndexField, RequiredPortionsField, AssignmentsField];

    /// <summary>
    /// Returns null only when the token is absent. An explicit JSON null is a JValue rather than a
    /// JObject, so it throws here. The deep clone lets callers edit the result without changing the
    /// source document.
    /// </summary>
    private static JObject? ReadObject(JToken? token, string path)
    {
        if (token is null)
            return null;
        if (token is not JObject value)
            throw new JsonSerializationException($"{path} must be an object.");
        return (JObject)value.DeepClone();
    }

    /// <summary>
    /// Requires an exact JToken type, so a float such as 2.0 fails an Integer check. The exception
    /// message uses the canonical field name whatever casing the document has.
    /// </summary>
    private static void ValidateRequired(JObject topology, string name, JTokenType type)
    {
        var value = topology.GetValue(name, StringComparison.OrdinalIgnoreCase);
        if (value is null || value.Type != type)
            throw new JsonSerializationException($"{ExecutionPath}.{name} must be {type}.");
    }

    /// <summary>
    /// Example: unitCount 4 with startingUnitIndex 2 gives units 2 to 5. The start index defaults
    /// to 0 when it is missing. The cast to long stops the end check from overflowing: a start of
    /// int.MaxValue with a count of 2 gives int.MaxValue + 1 and is rejected.
    /// </summary>
    private static void ValidateTopology(JObject topology)
    {
        ValidateRequired(topology, VersionField, JTokenType.String);
        ValidateRequired(topology, UnitCountField, JTokenType.Integer);
        var unitCount = topology.GetValue(UnitCountField, StringComparison.OrdinalIgnoreCase)!.Value<int>();
        var startToken = topology.GetValue(StartingUnitIndexField, StringComparison.OrdinalIgnoreCase);
        if (startToken is not null && startToken.Type != JTokenType.Integer)
            throw new JsonSerializationException($"{ExecutionPath}.{StartingUnitIndexField} must be Integer.");
        var start = startToken?.Value<int>() ?? 0;
        if (string.IsNullOrWhiteSpace(topology.GetValue(VersionField, StringComparison.OrdinalIgnoreCase)?.Value<string>())
            || unitCount < 1 || unitCount > MaximumUnitCount
            || start < 0 || start + (long)unitCount - 1 > int.MaxValue)
            throw new JsonSerializationException($"{ExecutionPath} requires a version and valid logical unit range.");

        var required = topology.GetValue(RequiredPortionsField, StringComparison.OrdinalIgnoreCase);
        var assignments = topology.GetValue(AssignmentsField, StringComparison.OrdinalIgnoreCase);
        // The portion and assignment checks are skipped only when both fields are missing or JSON
        // null. If either one has a value, both must be arrays and the portions array must be
        // non-empty.
        if (required is { Type: not JTokenType.Null }
            || assignments is { Type: not JTokenType.Null })
        {
            if (required is not JArray portions || assignments is not JArray owners || portions.Count == 0
                || portions.Any(value => value.Type != JTokenType.String
                    || string.IsNullOrWhiteSpace(value.Value<string>())))
                throw new JsonSerializationException($"{ExecutionPath} requires portion and assignment arrays together.");
            var values = portions.Values<string>().ToArray();
            // Holds the (unit, portion) pairs already claimed. Entries are added by ValidateOwner.
            var coverage = new HashSet<(int Unit, string Portion)>();
            if (values.Distinct(StringComparer.Ordinal).Count() != values.Length)
                throw new JsonSerializationException($"{ExecutionPath}.{RequiredPortionsField} contains duplicates.");
            foreach (var token in owners)
                ValidateOwner(token, values!, start, unitCount, coverage);
            // ValidateOwner rejects duplicate pairs, so equal counts mean full coverage. Example:
            // 3 units with portions ["top", "bottom"] need exactly 6 assignments.
            if (coverage.Count != unitCount * (long)values.Length)
                throw new JsonSerializationException($"{ExecutionPath}.{AssignmentsField} must cover every unit and portion.");
        }
    }

    /// <summary>
    /// Nest only has to be non-negative. It is not part of the coverage key, so one nest may own
    /// several units or portions.
    /// </summary>
    private static void ValidateOwner(
        JToken token,
        string[] portions,
        int start,
        int count,
        HashSet<(int Unit, string Portion)> coverage)
    {
        if (token is not JObject owner)
            throw new JsonSerializationException($"{ExecutionPath}.{AssignmentsField} requires objects.");
        ValidateRequired(owner, UnitIndexField, JTokenType.Integer);
        ValidateRequired(owner, NestField, JTokenType.Integer);
        ValidateRequired(owner, PortionField, JTokenType.String);
        var unit = owner.GetValue(UnitIndexField, StringComparison.OrdinalIgnoreCase)!.Value<int>();
        var nest = owner.GetValue(NestField, StringComparison.OrdinalIgnoreCase)!.Value<int>();
        var portion = owner.GetValue(PortionField, StringComparison.OrdinalIgnoreCase)!.Value<string>()!;
        // Add returns false for a pair that was already seen. This is what rejects two owners of
        // the same unit and portion.
        if (unit < start || unit >= start + (long)count || nest < 0 || !portions.Contains(portion, StringComparer.Ordinal)
            || !coverage.Add((unit, portion)))
            throw new JsonSerializationException($"{ExecutionPath}.{AssignmentsField} has an invalid or duplicate owner.");
    }

    /// <summary>
    /// Overlays execution topology onto a clone of the scan object and validates the result, so
    /// either tree may hold the topology. Neither input is mutated.
    /// </summary>
    public static JObject? Compose(JToken? execution, JToken? scan)
    {
        var executionObject = ReadObject(execution, ExecutionPath);
        var scanObject = ReadObject(scan, ScanPath);
        // With no execution object, the scan clone is returned without validation. That clone may
        // itself be null.
        if (executionObject is null)
            return scanObject;

        // Preserve every complete serialized scan parameter in addition to
        // its execution topology; relying on its typed Dto drops parsers and
        // any serializer-added fields.
        var composed = scanObject ?? new JObject();
        foreach (var name in TopologyFields)
        {
            var value = executionObject.GetValue(name, StringComparison.OrdinalIgnoreCase);
            var existing = composed.GetValue(name, StringComparison.OrdinalIgnoreCase);
            // A field present in both trees must be deeply equal. If it is only present in one,
            // there is no conflict.
            if (value is not null && existing is not null && !JToken.DeepEquals(value, existing))
                throw new JsonSerializationException($"Conflicting {ExecutionPath}.{name} and {ScanPath}.{name}.");
            if (value is not null)
            {
                // The key is removed before it is set so that a differently cased key, for example
                // "UnitCount", is replaced by the canonical name rather than kept alongside it.
                composed.Property(name, StringComparison.OrdinalIgnoreCase)?.Remove();
                composed[name] = value.DeepClone();
            }
        }
        ValidateTopology(composed);
        return composed;
    }

    /// <summary>
    /// Returns null when neither path exists. Otherwise it returns the validated topology fields
    /// alone, with no scan parameters.
    /// </summary>
    public static JObject? Topology(JToken? execution, JToken? scan)
    {
        var composed = Compose(execution, scan);
        if (composed is null)
            return null;
        var topology = new JObject();
        foreach (var name in TopologyFields)
        {
            if (composed.GetValue(name, StringComparison.OrdinalIgnoreCase) is { } value)
                topology[name] = value.DeepClone();
        }
        return topology;
    }

    public static void MergeForSave(JObject candidate, JToken serialized)
    {
        ArgumentNullException.ThrowIfNull(candidate);
        ArgumentNullException.ThrowIfNull(serialized);
        // Combined normalization is authoritative and remains strict; complete
        // the full-member merge before trimming the copied topology paths.
        Compose(serialized.SelectToken(ExecutionPath), serialized.SelectToken(ScanPath));
        foreach (var path in new[] { ExecutionPath, ScanPath })
        {
            if (serialized.SelectToken(path) is JObject value
                && candidate.SelectToken(path) is JObject target)
            {
                // The merge only happens where both the candidate and the serialized tree have an
                // object at the path. Arrays are replaced, not concatenated, and explicit nulls in
                // the serialized tree overwrite the candidate's values.
                target.Merge(value, new JsonMergeSettings
                {
                    MergeArrayHandling = MergeArrayHandling.Replace,
                    MergeNullValueHandling = MergeNullValueHandling.Merge,
                });
            }
        }
        NormalizeForSave(candidate);
    }

    public static void NormalizeForSave(JObject document)
    {
        ArgumentNullException.ThrowIfNull(document);
        var execution = document.SelectToken(ExecutionPath);
        var scan = document.SelectToken(ScanPath);
        // When neither path exists, the document is left unchanged.
        var combined = Compose(execution, scan);
        if (combined is null)
            return;

        // Resolve the authoritative split location before writing and keep
        // any unrelated execution-specific fields without violating whichever
        // tree already owns topology.
        var executionObject = ReadObject(execution, ExecutionPath) ?? new JObject();
        foreach (var name in TopologyFields)
        {
            if (combined.GetValue(name, StringComparison.OrdinalIgnoreCase) is { } value)
                executionObject[name] = value.DeepClone();
        }
        // The object is still empty only when there was no execution object and the scan tree had
        // no topology fields. In that case nothing is written.
        if (!executionObject.HasValues)
            return;
        // Revalidates the rebuilt execution object against the scan tree before the document is
        // modified. If this throws, the document is left as it was.
        Compose(executionObject, scan);

        // Replace scalar/object members atomically; only the topology members are trimmed.
        document[ApplicationNode]![ExecutionNode] = executionObject;
        if (scan is not JObject scanObject)
            return;
        // The scan token is the live node in the document, not a clone. Removing these fields
        // leaves the topology only under the execution path.
        foreach (var name in TopologyFields)
            scanObject.Property(name, StringComparison.OrdinalIgnoreCase)?.Remove();
    }
}
