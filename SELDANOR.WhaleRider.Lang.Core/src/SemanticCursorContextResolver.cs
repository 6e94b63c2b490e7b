/*
 * Works out what the cursor points at in a YAML document that has been bound to a schema. Resolve
 * finds the syntax node under the cursor and its lexical region, then uses ResolveBinding to get
 * the schema binding and the node that semantically owns it. It adjusts the lexical region for a
 * few list cases and asks the semantic resolver for the semantic region, packaging everything in a
 * SemanticCursorContext. ResolveBinding tries bindings on the cursor's own line, then walks up the
 * node's ancestors, and finally falls back to the root, passing each line or ancestor candidate
 * through the binding refiner. A missing schema, an empty line under an identifier list item, or a
 * new list line at the wrong column gives SemanticRegion.NONE without calling the semantic
 * resolver.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

using SELDANOR.WhaleRider.Types.Schema;

using System;
using System.Collections.Generic;
using System.Linq;

namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// When no schema binding was found, Binding and SemanticOwnerNode can hold null even though
    /// they are initialised with null!.
    /// </summary>
    public sealed record SemanticCursorContext
    {
        public YamlNode CurrentNode { get; init; } = null!;

        public YamlNode SemanticOwnerNode { get; init; } = null!;

        public SchemaBinding Binding { get; init; } = null!;

        public LexicalRegion LexicalRegion { get; init; }

        public SemanticRegion SemanticRegion { get; init; }
    }

    public sealed class SemanticCursorContextResolver : ISemanticCursorContextResolver
    {
        private readonly IRSLogger _logger;

        private readonly ICursorSyntaxResolver _cursorResolver;
        private readonly ILexicalRegionDetector _lexicalDetector;
        private readonly ISemanticRegionResolver _semanticResolver;
        private readonly ISchemaBindingRefiner _bindingRefiner;
        /// <summary>
        /// Used only in the list column check, and only when the list has no dash item whose indent
        /// can be copied.
        /// </summary>
        private readonly Int32 _indentUnit;

        public SemanticCursorContextResolver
        (
            IRSLogger logger,
            Int32 indentUnit,
            ICursorSyntaxResolver cursorResolver,
            ILexicalRegionDetector lexicalDetector,
            ISemanticRegionResolver semanticResolver,
            ISchemaBindingRefiner bindingRefiner
        )
        {
            _logger = logger;
            _cursorResolver = cursorResolver;
            _lexicalDetector = lexicalDetector;
            _semanticResolver = semanticResolver;
            _bindingRefiner = bindingRefiner;

            // A zero or negative unit falls back to 2 columns.
            _indentUnit = indentUnit > 0 ? indentUnit : 2;
        }

        /// <summary>
        /// Returns null when there is no bound root node or no syntax node under the cursor;
        /// otherwise it always returns a context, possibly with SemanticRegion.NONE.
        /// </summary>
        public SemanticCursorContext? Resolve(SchemaBindingContext bindingContext, OmniSharp.Extensions.LanguageServer.Protocol.Models.Position cursor)
        {
            _logger.Log(RSLogLevel.FULL_DEBUG, $"[SCCR] START | Cursor=({cursor.Line},{cursor.Character})");

            // The null-conditional chain also aborts when bindingContext itself is null.
            if (bindingContext?.Root?.YamlNode == null)
            {
                _logger.Log(RSLogLevel.FULL_DEBUG, $"[SCCR] ABORT | BindingResult or Root.YamlNode is NULL");
                return null;
            }

            YamlNode? currentNode = _cursorResolver.Resolve(bindingContext.Root.YamlNode, cursor);

            _logger.Log(RSLogLevel.FULL_DEBUG, $"[SCCR] CursorResolver → NodeLine={currentNode?.Line} " +
                                               $"Variant={currentNode?.Variant} Raw='{currentNode?.RawText}'");

            if (currentNode == null)
            {
                return null;
            }

            LexicalRegion lexical = _lexicalDetector.Detect(currentNode, cursor);

            _logger.Log(RSLogLevel.FULL_DEBUG, $"[SCCR] LexicalRegion={lexical}");

            (SchemaBinding? Binding, YamlNode? Owner) result = ResolveBinding(bindingContext, currentNode);

            SchemaBinding? binding = result.Binding;
            YamlNode? semanticOwner = result.Owner;

            _logger.Log(RSLogLevel.FULL_DEBUG, $"[SCCR] BindingResolved | " +
                                               $"Schema={binding?.SchemaNode?.Name ?? "<null>"} " +
                                               $"OwnerLine={semanticOwner?.Line} OwnerVar={semanticOwner?.Variant} " +
                                               $"OwnerRaw='{semanticOwner?.RawText}'");

            // Reached both when no binding exists at all and when a binding has no schema node, so
            // Binding may be null in this result.
            if (binding?.SchemaNode == null)
            {
                _logger.Log(RSLogLevel.FULL_DEBUG, $"[SCCR] No schema binding → SemanticRegion=None");

                return new SemanticCursorContext
                {
                    CurrentNode = currentNode,
                    SemanticOwnerNode = semanticOwner,
                    Binding = binding!,
                    LexicalRegion = lexical,
                    SemanticRegion = SemanticRegion.NONE
                };
            }

            SchemaNode schema = binding.SchemaNode;

            // Text typed after a dash in a list of scalars, such as "- na" with no colon yet, is
            // read as the start of a key; the region becomes KEY_TOKEN and the value token itself
            // becomes the owner.
            if (lexical == LexicalRegion.NONE && currentNode.Variant == YamlNodeVariant.VALUE && schema.StructureKind == SchemaStructureKind.SCALAR && (schema.Parent?.StructureKind == SchemaStructureKind.LIST) && !String.IsNullOrEmpty(currentNode.RawText) && !currentNode.RawText.Contains(':'))
            {
                _logger.Log(RSLogLevel.FULL_DEBUG, $"[SCCR] Dash-item partial key detected → Promoting LexicalRegion.None → KeyToken and transferring semantic ownership to scalar token");

                lexical = LexicalRegion.KEY_TOKEN;
                semanticOwner = currentNode;
            }

            // An empty line where the binding is an identifier inside a list is a dead zone;
            // nothing can be completed there.
            if (lexical == LexicalRegion.EMPTY_LINE && schema.StructureKind == SchemaStructureKind.IDENTIFIER && binding.Parent?.SchemaNode?.StructureKind == SchemaStructureKind.LIST)
            {
                _logger.Log(RSLogLevel.FULL_DEBUG, $"[SCCR] DeadZone | EmptyLine under scalar sequence item → None");

                return new SemanticCursorContext
                {
                    CurrentNode = currentNode,
                    SemanticOwnerNode = semanticOwner,
                    Binding = binding!,
                    LexicalRegion = lexical,
                    SemanticRegion = SemanticRegion.NONE
                };
            }

            // On an empty line or at a line start in a list, a new item is only legal at the
            // list's item column.
            if (lexical == LexicalRegion.EMPTY_LINE || lexical == LexicalRegion.LINE_START)
            {
                if (schema.StructureKind == SchemaStructureKind.LIST)
                {
                    SchemaBinding parentBinding = binding;

                    if (parentBinding.SchemaNode.StructureKind == SchemaStructureKind.IDENTIFIER
                        && parentBinding.Parent?.SchemaNode?.StructureKind == SchemaStructureKind.LIST)
                    {
                        parentBinding = parentBinding.Parent!;
                    }

                    // The first dash child's indent is taken as the column for new items.
                    YamlNode? dashSibling = parentBinding.Children.Select(c => c.YamlNode).FirstOrDefault(n => n.Variant == YamlNodeVariant.DASH);

                    // Example: with no dash children, a list node at indent 2 and a unit of 2
                    // expect column 4, so a cursor at column 3 yields NONE.
                    Int32 expectedIndent = dashSibling != null ? dashSibling.Indent : parentBinding.YamlNode.Indent + _indentUnit;

                    _logger.Log(RSLogLevel.FULL_DEBUG, $"[SCCR] Sequence legality check | " +
                                                       $"CursorCol={cursor.Character} ExpectedIndent={expectedIndent}");

                    if (cursor.Character != expectedIndent)
                    {
                        _logger.Log(RSLogLevel.FULL_DEBUG, $"[SCCR] Sequence legality FAIL → None");

                        return new SemanticCursorContext
                        {
                            CurrentNode = currentNode,
                            SemanticOwnerNode = semanticOwner,
                            Binding = binding!,
                            LexicalRegion = lexical,
                            SemanticRegion = SemanticRegion.NONE
                        };
                    }
                }
            }

            _logger.Log(RSLogLevel.FULL_DEBUG, $"[SCCR] SemanticResolve | " +
                                               $"Lexical={lexical} Schema={schema.Name} " +
                                               $"OwnerVar={semanticOwner?.Variant} OwnerRaw='{semanticOwner?.RawText}'");

            // If ResolveBinding found no owner, the node under the cursor stands in.
            SemanticRegion semantic = _semanticResolver.Resolve(lexical, schema, semanticOwner ?? currentNode);

            _logger.Log(RSLogLevel.FULL_DEBUG, $"[SCCR] SemanticRegion={semantic}");

            return new SemanticCursorContext
            {
                CurrentNode = currentNode,
                SemanticOwnerNode = semanticOwner,
                Binding = binding!,
                LexicalRegion = lexical,
                SemanticRegion = semantic
            };
        }

        /// <summary>
        /// Resolves binding + semantic owner
        /// </summary>
        private (SchemaBinding? Binding, YamlNode? Owner) ResolveBinding(SchemaBindingContext bindingContext, YamlNode currentNode)
        {
            // The line match prefers the binding whose node is the current node, because
            // OrderByDescending puts true before false; otherwise the first binding on the line
            // wins. The owner returned is that binding's node, which can differ from the current
            // node.
            _logger.Log(RSLogLevel.FULL_DEBUG, $"[SCCR] ResolveBinding START | CurrentLine={currentNode.Line}");

            if (bindingContext.ByLine.TryGetValue(currentNode.Line, out IReadOnlyList<SchemaBinding> bindingsOnLine))
            {
                SchemaBinding? best = bindingsOnLine.Where(b => b.SchemaNode != null).OrderByDescending(b => b.YamlNode == currentNode).FirstOrDefault();

                if (best != null)
                {
                    _logger.Log(RSLogLevel.FULL_DEBUG, "[SCCR] ResolveBinding | BestOnLine Schema=" + best.SchemaNode!.Name);

                    SchemaBinding? refined = _bindingRefiner.Refine(new SchemaRefinementContext { BaseBinding = best, OwnerNode = currentNode, BindingContext = bindingContext });

                    // If refinement yields no schema, the search continues with the ancestors
                    // instead of returning the unrefined binding.
                    if (refined?.SchemaNode != null)
                    {
                        _logger.Log(RSLogLevel.FULL_DEBUG, "[SCCR] ResolveBinding | Refined Schema=" + refined.SchemaNode.Name);

                        return (refined, best.YamlNode);
                    }
                }
            }

            // Walking up, only a binding on exactly the ancestor node counts. The refiner still
            // receives the current node as owner, while the ancestor is returned as semantic
            // owner.
            YamlNode? node = currentNode.Parent;

            while (node != null)
            {
                if (bindingContext.ByLine.TryGetValue(node.Line, out IReadOnlyList<SchemaBinding> bindings))
                {
                    SchemaBinding? match = bindings.FirstOrDefault(b => b.YamlNode == node && b.SchemaNode != null);

                    if (match != null)
                    {
                        _logger.Log(RSLogLevel.FULL_DEBUG, "[SCCR] ResolveBinding | ParentMatch Schema=" + match.SchemaNode!.Name);

                        SchemaBinding? refined = _bindingRefiner.Refine( new SchemaRefinementContext { BaseBinding = match, OwnerNode = currentNode, BindingContext = bindingContext });

                        if (refined?.SchemaNode != null)
                        {
                            _logger.Log(RSLogLevel.FULL_DEBUG, "[SCCR] ResolveBinding | RefinedParent Schema=" + refined.SchemaNode.Name);

                            return (refined, node);
                        }
                    }
                }

                node = node.Parent;
            }

            // The root fallback is returned without refinement.
            if (bindingContext.Root?.SchemaNode != null)
            {
                _logger.Log(RSLogLevel.FULL_DEBUG, "[SCCR] ResolveBinding | Falling back to Root Schema=" + bindingContext.Root.SchemaNode.Name);

                return (bindingContext.Root, bindingContext.Root.YamlNode);
            }

            _logger.Log(RSLogLevel.FULL_DEBUG, "[SCCR] ResolveBinding END | No binding found");

            // Resolve treats this pair as "no schema" and returns a NONE context.
            return (null, null);
        }
    }
}
