/*
 * Lists the market sectors a company can be classed under, each with a readable Description and a
 * FieldPrecedence rank; the ranks run 1 to 11 in declaration order.
 */
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public enum Sector
    {
        /// <summary>
        /// NONE has the underlying value 0, so default(Sector) is NONE; it is the only member with
        /// no Description or FieldPrecedence.
        /// </summary>
        NONE,

        /// <summary>
        /// Because NONE takes 0, each ranked member's FieldPrecedence equals its underlying value:
        /// BASICMATERIALS is 1 and ranked 1, UTILITIES is 11 and ranked 11.
        /// </summary>
        [Description("Basic materials such as metals, chemicals, and forestry")]
        [FieldPrecedence(1)]
        BASICMATERIALS,

        [Description("Telecom, media, and communication services")]
        [FieldPrecedence(2)]
        COMMUNICATIONSERVICES,

        [Description("Consumer discretionary goods such as automotive, apparel and travel")]
        [FieldPrecedence(3)]
        CONSUMERCYCLICAL,

        [Description("Essential consumer goods such as food, beverages, and household items")]
        [FieldPrecedence(4)]
        CONSUMERDEFENSIVE,

        [Description("Energy producers and related services such as oil & gas")]
        [FieldPrecedence(5)]
        ENERGY,

        [Description("Banks, insurance companies, and financial services")]
        [FieldPrecedence(6)]
        FINANCIALSERVICES,

        [Description("Healthcare providers, biotech, and pharmaceuticals")]
        [FieldPrecedence(7)]
        HEALTHCARE,

        [Description("Manufacturing, construction, and industrial operations")]
        [FieldPrecedence(8)]
        INDUSTRIALS,

        [Description("Real estate services, REITs, and property development")]
        [FieldPrecedence(9)]
        REALESTATE,

        [Description("Technology companies including software, hardware, and semiconductors")]
        [FieldPrecedence(10)]
        TECHNOLOGY,

        [Description("Utilities such as water, electricity, and gas suppliers")]
        [FieldPrecedence(11)]
        UTILITIES
    }
}
