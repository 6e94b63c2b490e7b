using System;
using Antlr4.Runtime;
using Antlr4.Runtime.Atn;
using DFA = Antlr4.Runtime.Dfa.DFA;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Sharpen;
using Antlr4.Runtime.Tree;

/// <summary>
/// This interface defines a complete generic visitor for a parse tree produced
/// by <see cref="ExpressionParser"/>.
/// </summary>
/// <typeparam name="Result">The return type of the visit operation.</typeparam>
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.13.1")]
[System.CLSCompliant(false)]
public interface IExpressionVisitor<Result> : IParseTreeVisitor<Result>
{
    /// <summary>
    /// Visit a parse tree produced by <see cref="ExpressionParser.expression"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitExpression([NotNull] ExpressionParser.ExpressionContext context);
    /// <summary>
    /// Visit a parse tree produced by <see cref="ExpressionParser.orChain"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitOrChain([NotNull] ExpressionParser.OrChainContext context);
    /// <summary>
    /// Visit a parse tree produced by <see cref="ExpressionParser.andChain"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitAndChain([NotNull] ExpressionParser.AndChainContext context);
    /// <summary>
    /// Visit a parse tree produced by <see cref="ExpressionParser.equalityChain"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitEqualityChain([NotNull] ExpressionParser.EqualityChainContext context);
    /// <summary>
    /// Visit a parse tree produced by <see cref="ExpressionParser.relationalChain"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitRelationalChain([NotNull] ExpressionParser.RelationalChainContext context);
    /// <summary>
    /// Visit a parse tree produced by <see cref="ExpressionParser.addChain"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitAddChain([NotNull] ExpressionParser.AddChainContext context);
    /// <summary>
    /// Visit a parse tree produced by <see cref="ExpressionParser.multChain"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitMultChain([NotNull] ExpressionParser.MultChainContext context);
    /// <summary>
    /// Visit a parse tree produced by the <c>UnaryOp</c>
    /// labeled alternative in <see cref="ExpressionParser.unaryExpr"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitUnaryOp([NotNull] ExpressionParser.UnaryOpContext context);
    /// <summary>
    /// Visit a parse tree produced by the <c>UnaryPass</c>
    /// labeled alternative in <see cref="ExpressionParser.unaryExpr"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitUnaryPass([NotNull] ExpressionParser.UnaryPassContext context);
    /// <summary>
    /// Visit a parse tree produced by the <c>EnumMemberExpr</c>
    /// labeled alternative in <see cref="ExpressionParser.primaryExpr"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitEnumMemberExpr([NotNull] ExpressionParser.EnumMemberExprContext context);
    /// <summary>
    /// Visit a parse tree produced by the <c>IdentifierExpr</c>
    /// labeled alternative in <see cref="ExpressionParser.primaryExpr"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitIdentifierExpr([NotNull] ExpressionParser.IdentifierExprContext context);
    /// <summary>
    /// Visit a parse tree produced by the <c>NumberExpr</c>
    /// labeled alternative in <see cref="ExpressionParser.primaryExpr"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitNumberExpr([NotNull] ExpressionParser.NumberExprContext context);
    /// <summary>
    /// Visit a parse tree produced by the <c>StringExpr</c>
    /// labeled alternative in <see cref="ExpressionParser.primaryExpr"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitStringExpr([NotNull] ExpressionParser.StringExprContext context);
    /// <summary>
    /// Visit a parse tree produced by the <c>BooleanExpr</c>
    /// labeled alternative in <see cref="ExpressionParser.primaryExpr"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitBooleanExpr([NotNull] ExpressionParser.BooleanExprContext context);
    /// <summary>
    /// Visit a parse tree produced by the <c>ParenExpr</c>
    /// labeled alternative in <see cref="ExpressionParser.primaryExpr"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitParenExpr([NotNull] ExpressionParser.ParenExprContext context);
    /// <summary>
    /// Visit a parse tree produced by <see cref="ExpressionParser.qualifiedIdentifier"/>.
    /// </summary>
    /// <param name="context">The parse tree.</param>
    /// <return>The visitor result.</return>
    Result VisitQualifiedIdentifier([NotNull] ExpressionParser.QualifiedIdentifierContext context);
}
