/*
 * Maps a lexical cursor region and the schema node at that position to a semantic region. Resolve
 * first handles a null schema, then applies context rules for empty lines and line starts. Only
 * after that does it switch on the lexical region, handing key, value and dash cases to small
 * helpers that look only at the schema node's structure and value kinds. For scalars after a
 * value, it also inspects the owner node's raw text to tell a finished value from one still being
 * typed.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// Resolves LexicalRegion + SchemaNode into SemanticRegion.
    /// Completely compiler-private.
    /// </summary>
    public sealed class SemanticRegionResolver : ISemanticRegionResolver
    {
        private readonly IRSLogger _logger;

        public SemanticRegionResolver(IRSLogger logger)
        {
            _logger = logger;
        }

        public SemanticRegion Resolve(
            LexicalRegion lexicalRegion,
            SchemaNode schemaNode,
            YamlNode ownerNode)
        {
            _logger.Log(
                RSLogLevel.TRACE,
                $"[SemanticRegionResolver] START | " +
                $"Lexical={lexicalRegion} | " +
                $"Schema={schemaNode?.Name ?? "<null>"} | " +
                $"Structure={schemaNode?.StructureKind} | " +
                $"ValueKind={schemaNode?.ValueKind}"
            );

            // Without a schema node nothing can be inferred, so NONE is returned before any other
            // check.
            if (schemaNode is null)
            {
                _logger.Log(RSLogLevel.TRACE,
                    "[SemanticRegionResolver] → None (schema is null)");
                return SemanticRegion.NONE;
            }

            // ------------------------------------------------------------
            // Empty-line semantics (context-aware)
            // ------------------------------------------------------------
            if (lexicalRegion == LexicalRegion.EMPTY_LINE)
            {
                // An empty line under a MAPPING gives a key and under a SEQUENCE an item; under
                // other structures it falls through to the switch default, which gives VALUE only
                // for a scalar with a value kind.
                if (schemaNode.StructureKind == SchemaStructureKind.MAPPING)
                    return SemanticRegion.MAPPING_KEY;

                if (schemaNode.StructureKind == SchemaStructureKind.SEQUENCE)
                    return SemanticRegion.SEQUENCE_ITEM;
            }

            // ------------------------------------------------------------
            // Line-start semantics
            // ------------------------------------------------------------
            if (lexicalRegion == LexicalRegion.LINE_START)
            {
                // At a line start only a SEQUENCE is handled here; other structures reach the
                // switch and land in the default case.
                if (schemaNode.StructureKind == SchemaStructureKind.SEQUENCE)
                    return SemanticRegion.SEQUENCE_ITEM;
            }

            switch (lexicalRegion)
            {
                case LexicalRegion.KEY_TOKEN:
                    // A key token on a scalar with a value kind is treated as the value itself;
                    // otherwise only a MAPPING schema yields MAPPING_KEY.
                    if (schemaNode.StructureKind == SchemaStructureKind.SCALAR &&
                        schemaNode.ValueKind != SchemaValueKind.NONE)
                    {
                        _logger.Log(RSLogLevel.TRACE,
                            "[SemanticRegionResolver] → Value (scalar key token)");
                        return SemanticRegion.VALUE;
                    }

                    return ResolveMappingKey(schemaNode);

                case LexicalRegion.AFTER_COLON:
                    return ResolveValue(schemaNode);

                case LexicalRegion.AFTER_VALUE:
                    // Expressions stay in VALUE after the value text, while other scalars with a
                    // value kind stay in VALUE only until a trailing space appears.
                    if (schemaNode.ValueKind == SchemaValueKind.EXPRESSION || schemaNode.IsExpression)
                        return SemanticRegion.VALUE;
                    else if (
                        schemaNode.StructureKind == SchemaStructureKind.SCALAR &&
                        schemaNode.ValueKind != SchemaValueKind.NONE)
                    {
                        string rawRaw = ownerNode?.RawText ?? string.Empty;

                        // Example: owner text "level: deb" gives VALUE, while "level: debug " ends
                        // in a space and gives NONE; a null owner counts as empty text and gives
                        // VALUE.
                        if (rawRaw.EndsWith(" "))
                        {
                            _logger.Log(RSLogLevel.TRACE,
                                "[SemanticRegionResolver] → None (scalar value completed)");

                            return SemanticRegion.NONE;
                        }

                        return SemanticRegion.VALUE;
                    }
                    else
                    {
                        return SemanticRegion.NONE;
                    }

                case LexicalRegion.DASH:
                    return ResolveSequenceItem(schemaNode);

                default:
                    if (schemaNode.StructureKind == SchemaStructureKind.SCALAR &&
                        schemaNode.ValueKind != SchemaValueKind.NONE)
                    {
                        return SemanticRegion.VALUE;
                    }
                    return SemanticRegion.NONE;
            }
        }

        private static SemanticRegion ResolveMappingKey(SchemaNode schema)
        {
            if (schema.StructureKind != SchemaStructureKind.MAPPING)
                return SemanticRegion.NONE;

            return SemanticRegion.MAPPING_KEY;
        }

        private static SemanticRegion ResolveValue(SchemaNode schema)
        {
            // A value region is offered when the schema has a value kind or is flagged as an
            // expression or identifier, even with ValueKind NONE.
            if (schema.ValueKind == SchemaValueKind.NONE &&
                !schema.IsExpression &&
                !schema.IsIdentifier)
            {
                return SemanticRegion.NONE;
            }

            return SemanticRegion.VALUE;
        }

        private static SemanticRegion ResolveSequenceItem(SchemaNode schema)
        {
            // After a dash the region follows the schema structure: a SEQUENCE gives an item, a
            // MAPPING a key and a SCALAR a value.
            return schema.StructureKind switch
            {
                SchemaStructureKind.SEQUENCE => SemanticRegion.SEQUENCE_ITEM,
                SchemaStructureKind.MAPPING => SemanticRegion.MAPPING_KEY,
                SchemaStructureKind.SCALAR => SemanticRegion.VALUE,
                _ => SemanticRegion.NONE
            };
        }
    }
}
