/*
 * Field code enumerations. FieldDescs repeats every MiniBookFields and CustomFields name, but each
 * enum numbers from zero, so OVD is 0 in MiniBookFields and 16 in FieldDescs; casting the integer
 * value between them gives the wrong field.
 */
namespace Vellanex.DDEServer
{
    public enum MiniBookFields
    {
        OVD,
        OCP,
        NOV,
        NOC,
        QOV,
        QOC
    }

    public enum CustomFields
    {
        VH
    }

    public enum FieldDescs
    {
        NOM,
        ULT,
        NEG,
        QTT,
        VFT,
        HOR,
        DAT,
        ABE,
        MAX,
        MIN,
        VAR,
        FEC,
        QUL,
        VFU,
        VAP,
        VH,
        OVD,
        OCP,
        NOV,
        NOC,
        QOV,
        QOC,
        SEL,
        BUY,
        SEC,
        BUC,
        BDE,
        FOQ,
        IOO,
        ISI,
        BOL,
        PEO,
        DEO,
        SET,
        SUS,
        SEG,
        LOT,
        POO,
        TIP,
        TIT
    }
}
