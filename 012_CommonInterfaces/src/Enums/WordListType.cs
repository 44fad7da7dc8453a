/*
 * Word list categories with explicit values 0 to 18, so stored numbers do not shift if members
 * move; User1 to User3 take 13 to 15 between the built-in categories.
 */
namespace Common.Interfaces.Enums
{
    public enum WordListType
    {
        Undefined = 0,
        NoAuxiliaryParameter = 1,
        MonoSyllabicWords = 2,
        MultiSyllabicWords = 3,
        DichoticWords = 4,
        Freiburger = 5,
        Reim = 6,
        Numerals = 7,
        SpondaicWords = 8,
        ConversationalSpeech = 9,
        PhoneticallyBalanced = 10,
        SentenceMaterial = 11,
        BodyParts = 12,
        User1 = 13,
        User2 = 14,
        User3 = 15,
        CID_W22 = 16,
        NU_6 = 17,
        CID_W1 = 18
    }
}
