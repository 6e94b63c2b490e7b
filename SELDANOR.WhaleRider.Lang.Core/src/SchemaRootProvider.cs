/*
 * Supplies schema roots for documents. The constructor builds the global schema once, and
 * GetDocumentRoot maps a document's file name to a DocumentKind and returns the global root's
 * child stored under that kind. A file matching no known suffix gets null. A known kind with no
 * child in the schema makes Require log a critical message and throw.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Contracts;
using SELDANOR.WhaleRider.Types.Schema;
using System;
using System.Collections.Generic;
using System.IO;

namespace SELDANOR.WhaleRider.Lang.Core
{
  public sealed class SchemaRootProvider : ISchemaRootProvider
  {
    /// <summary>
    /// Global schema keys are the enum names, such as "TRADE_PLAN", not these suffixes. The
    /// suffixes only recognise file names ending in the suffix plus ".yaml" or ".yml", e.g.
    /// "q3.strategy.yml".
    /// </summary>
    private static readonly Dictionary<DocumentKind, string> _suffixMap =
      new()
      {
        { DocumentKind.TRADE_PLAN, "trade-plan" },
        { DocumentKind.RISK_POLICY, "risk-policy" },
        { DocumentKind.STRATEGY, "strategy" },
        { DocumentKind.SIMULATION, "simulation" },
        { DocumentKind.BROKER_EXECUTION, "broker-execution" }
      };

    private readonly IRSLogger _logger;
    /// <summary>
    /// Built once in the constructor and shared by every call; GetGlobalRoot hands out this same
    /// instance.
    /// </summary>
    private readonly SchemaNode _schemaRoot;

    public SchemaRootProvider(IRSLogger logger, ISchemaBuilder schemaBuilder)
    {
      _logger = logger;

      _logger.Log(RSLogLevel.Debug,
          "SchemaDocumentRootProvider ctor START | Building global schema");
      _schemaRoot = schemaBuilder.Build();

      _logger.Log(RSLogLevel.Debug,
          $"Global schema built | RootChildrenCount={_schemaRoot?.Children?.Count}");
    }

    public SchemaNode GetGlobalRoot()
    {
      return _schemaRoot;
    }

    public SchemaNode GetDocumentRoot(DocumentUri documentUri)
    {
      _logger.Log(RSLogLevel.Debug,
          $"GetDocumentRoot START | Uri={documentUri?.ToString() ?? "NULL"}");

      var kind = ResolveKind(documentUri);

      _logger.Log(RSLogLevel.Debug,
          $"Resolved document kind | Kind={kind}");

      if (kind == null)
      {
        // A file whose name matches no known suffix has no schema root; callers then clear its
        // diagnostics.
        return null;
      }

      _logger.Log(RSLogLevel.Debug,
          $"Resolved schema root key | Key={kind}");

      // ToString on the nullable yields the enum name, so a trade-plan file looks up the child
      // keyed "TRADE_PLAN".
      var node = Require(kind.ToString());

      _logger.Log(RSLogLevel.Debug,
          $"Schema document root resolved | Node={node.Name}");

      return node;

    }

    public static DocumentKind? ResolveKind(DocumentUri documentUri)
    {
      if (documentUri == null)
        return null;

      // Matching is case-insensitive on the file name only, so "My.Trade-Plan.YML" resolves to
      // TRADE_PLAN.
      string file = Path
        .GetFileName(documentUri.Path)
        .ToLowerInvariant();

      foreach (var (kind, suffix) in _suffixMap)
      {
        // Only these two extensions are accepted; "plan.trade-plan.json" resolves to null.
        if (file.EndsWith(suffix + ".yaml") ||
            file.EndsWith(suffix + ".yml"))
        {
          return kind;
        }
      }

      return null;
    }

    private SchemaNode Require(string key)
    {
      _logger.Log(RSLogLevel.Debug,
          $"Require schema root | Key={key}");

      // A missing child is not handled like an unknown file. It is logged at Critical and raised
      // as InvalidOperationException instead of returning null.
      if (!_schemaRoot.Children.TryGetValue(key, out var node))
      {
        _logger.Log(RSLogLevel.Critical,
            $"Schema root '{key}' not found in global schema.", true);

        throw new InvalidOperationException(
            $"Schema does not define root '{key}'.");
      }

      return node;
    }
  }
}
