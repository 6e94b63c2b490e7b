// Grammar of the expression fields (IS:, IF:). ExpressionLexer, ExpressionParser and
// ExpressionBaseVisitor beside it are generated from it by regenerate.sh; the visitor interface
// is the committed IExpressionVisitor.cs. Generated without a package: the classes live in the
// global namespace.
//
// IdentifierValidationRule and CycleValidationRule compare token types with ExpressionLexer.DOT and
// ExpressionLexer.IDENTIFIER, the token types numbered beside the lexer rules below.
//
// ExpressionTypeEvaluator reads the chain levels through orExpr(), andExpr(), equalityExpr(),
// relationalExpr(), additiveExpr() and multiplicativeExpr(), and folds the equality, relational,
// additive and multiplicative chains from their children as operand, operator, operand, ...
grammar Expression;

// ----------------------------------------------------------------------------- parser

expression
    : orExpr EOF
    ;

orExpr
    : andExpr (OR_OP andExpr)*                                            # OrChain
    ;

andExpr
    : equalityExpr (AND_OP equalityExpr)*                                 # AndChain
    ;

equalityExpr
    : relationalExpr ((EQ_OP | NEQ_OP) relationalExpr)*                   # EqualityChain
    ;

relationalExpr
    : additiveExpr ((GT_OP | GTE_OP | LT_OP | LTE_OP) additiveExpr)*      # RelationalChain
    ;

additiveExpr
    : multiplicativeExpr ((ADD_OP | SUB_OP) multiplicativeExpr)*          # AddChain
    ;

multiplicativeExpr
    : unaryExpr ((MUL_OP | DIV_OP) unaryExpr)*                            # MultChain
    ;

unaryExpr
    : (ADD_OP | SUB_OP) unaryExpr                                         # UnaryOp
    | primaryExpr                                                         # UnaryPass
    ;

primaryExpr
    : qualifiedIdentifier                                                 # EnumMemberExpr
    | IDENTIFIER                                                          # IdentifierExpr
    | NUMBER                                                              # NumberExpr
    | STRING                                                              # StringExpr
    | BOOLEAN                                                             # BooleanExpr
    | LPAREN orExpr RPAREN                                                # ParenExpr
    ;

// Enum member such as Side.BUY; chains such as Execution.Source.Broadcast.Action too.
qualifiedIdentifier
    : IDENTIFIER (DOT IDENTIFIER)+
    ;

// ----------------------------------------------------------------------------- lexer
// Token types are numbered in this order, starting at 1. There is no catch-all token: any other
// character is a lexer error (StrictLexerErrorListener).

OR_OP      : 'OR' ;                 //  1  upper case only, as ExpressionTokenizer
AND_OP     : 'AND' ;                //  2
EQ_OP      : '==' ;                 //  3
NEQ_OP     : '!=' ;                 //  4
GT_OP      : '>' ;                  //  5
GTE_OP     : '>=' ;                 //  6
LT_OP      : '<' ;                  //  7
LTE_OP     : '<=' ;                 //  8
ADD_OP     : '+' ;                  //  9
SUB_OP     : '-' ;                  // 10
MUL_OP     : '*' ;                  // 11
DIV_OP     : '/' ;                  // 12
LPAREN     : '(' ;                  // 13
RPAREN     : ')' ;                  // 14
DOT        : '.' ;                  // 15  IdentifierValidationRule.DotTokenType
BOOLEAN    : 'true' | 'false' | 'TRUE' | 'FALSE' ;                       // 16  before IDENTIFIER
NUMBER     : DIGIT+ ('.' DIGIT+)? ;                                      // 17  10, 5.4
STRING     : '"'  ( ESC | ~["\\] )* '"'
           | '\'' ( ESC | ~['\\] )* '\''
           ;                                                             // 18  'BUY', "AAPL"
IDENTIFIER : [\p{L}_] [\p{L}\p{Nd}_]* ;                                  // 19  IdentifierTokenType
WS         : [ \t\r\n]+ -> skip ;                                        // 20  never a token

fragment DIGIT : [0-9] ;
fragment ESC   : '\\' . ;
