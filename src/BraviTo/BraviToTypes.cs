namespace BraviTo
{
  /// <summary>
  /// ekdtUnknown is the zero value, so a default field reads as unknown. Members are numbered by
  /// position, so inserting one renumbers every member after it.
  /// </summary>
  public enum EkDataType : byte
  {
    ekdtUnknown, ekdtString, ekdtNumber, ekdtBoolean, ekdtDateTime
  };

  /// <summary>
  /// ffGeneral is the zero value, so it is the format any default field holds.
  /// </summary>
  public enum EkFloatFormat : byte
  {
    ffGeneral, ffExponent, ffFixed, ffNumber, ffCurrency
  }

  /// <summary>
  /// Windows locale identifiers, one per language. Because these are const, their values are copied
  /// into calling assemblies at compile time, and changing one means rebuilding those callers. A
  /// ushort holds only the 16-bit language ID, so full LCIDs with sort bits above bit 15 do not
  /// fit.
  /// </summary>
  public static class EkLangID
  {
    public const ushort wdAfrikaans =  1078;  //Afrikaans 
    public const ushort wdAlbanian= 1052;  //Albanian 
    public const ushort wdArabic =  1025;  //Arabic 
    public const ushort wdArabicAlgeria= 5121;  //Arabic (Algeria) 
    public const ushort wdArabicBahrain= 15361; //Arabic (Bahrain) 
    public const ushort wdArabicEgypt= 3073;  //Arabic (Egypt) 
    public const ushort wdArabicIraq =2049;  //Arabic (Iraq) 
    public const ushort wdArabicJordan= 11265; //Arabic (Jordan) 
    public const ushort wdArabicKuwait=13313; //Arabic (Kuwait) 
    public const ushort wdArabicLebanon= 12289; //Arabic (Lebanon) 
    public const ushort wdArabicLibya= 4097;  //Arabic (Libya) 
    public const ushort wdArabicMorocco=6145;  //Arabic (Morocco) 
    public const ushort wdArabicOman = 8193;  //Arabic (Oman) 
    public const ushort wdArabicQatar= 16385; //Arabic (Qatar) 
    public const ushort wdArabicSyria= 10241; //Arabic (Syria) 
    public const ushort wdArabicTunisia= 7169;  //Arabic (Tunisia) 
    public const ushort wdArabicUAE = 14337; //Arabic (U.A.E.) 
    public const ushort wdArabicYemen=9217;  //Arabic (Yemen) 
    public const ushort wdArmenian=1067;  //Armenian 
    public const ushort wdAssamese=1101;  //Assamese 
    public const ushort wdAzeriCyrillic= 2092; //Azeri (Cyrillic) 
    public const ushort wdAzeriLatin= 1068; //Azeri (Latin) 
    public const ushort wdBasque =1069;  //Basque 
    public const ushort wdBelgianDutch=2067;  //Belgian (Dutch) 
    public const ushort wdBelgianFrench= 2060; //Belgian (French) 
    public const ushort wdBengali= 1093;  //Bengali 
    public const ushort wdBrazilianPortuguese= 1046; //Brazilian Portuguese 
    public const ushort wdBulgarian=1026;  //Bulgarian 
    public const ushort wdBurmese= 1109;   //Burmese 
    public const ushort wdByelorussian=1059; //Byelorussian 
    public const ushort wdCatalan = 1027;  //Catalan 
    /// <summary>
    /// Chinese variants share primary 0x04: 1028, 2052, 3076, 4100 and 5124 differ only in value
    /// &gt;&gt; 10, which gives 1 to 5.
    /// </summary>
    public const ushort wdChineseHongKong = 3076;  //Chinese (Hong Kong S.A.R.) 
    public const ushort wdChineseMacao=5124;  //Chinese (Macao S.A.R.) 
    public const ushort wdChineseSingapore=4100;   //Chinese (Singapore) 
    public const ushort wdCroatian = 1050;  //Croatian 
    public const ushort wdCzech = 1029;  //Czech 
    public const ushort wdDanish =1030;  //Danish 
    public const ushort wdDutch = 1043;  //Dutch 
    public const ushort wdEnglishAUS = 3081;  //English (Australia) 
    public const ushort wdEnglishBelize = 10249;  //English (Belize) 
    public const ushort wdEnglishCanadian = 4105;  //English (Canada) 
    public const ushort wdEnglishCaribbean= 9225;  //English (Caribbean) 
    public const ushort wdEnglishIreland= 6153;  //English (Ireland) 
    public const ushort wdEnglishJamaica= 8201;  //English (Jamaica) 
    public const ushort wdEnglishNewZealand=5129;  //English (New Zealand) 
    public const ushort wdEnglishPhilippines= 13321; //English (Philippines) 
    public const ushort wdEnglishSouthAfrica=7177;  //English (South Africa) 
    public const ushort wdEnglishTrinidad=11273;  //English (Trinidad) 
    /// <summary>
    /// 2057 is 0x0809, with the same primary 0x09 as wdEnglishUS and sublanguage 2. So value &amp;
    /// 0x3FF yields 9 for every English variant here, for example 3081 &amp; 0x3FF = 9.
    /// </summary>
    public const ushort wdEnglishUK =2057;  //English (United Kingdom) 
    /// <summary>
    /// 1033 is 0x0409: the low 10 bits hold the primary language 0x09, and the bits above hold
    /// sublanguage 1.
    /// </summary>
    public const ushort wdEnglishUS = 1033;  //English (United States) 
    public const ushort wdEnglishZimbabwe= 12297; //English (Zimbabwe) 
    public const ushort wdEstonian=1061;  //Estonian 
    public const ushort wdFaeroese = 1080;  //Faeroese 
    public const ushort wdFarsi = 1065;  //Farsi 
    public const ushort wdFinnish = 1035;  //Finnish 
    public const ushort wdFrench =1036;  //French 
    public const ushort wdFrenchCameroon= 11276; //French (Cameroon) 
    public const ushort wdFrenchCanadian = 3084;  //French (Canada) 
    public const ushort wdFrenchCotedIvoire=12300; //French (Cote d'Ivoire) 
    public const ushort wdFrenchLuxembourg=5132;  //French (Luxembourg) 
    public const ushort wdFrenchMali= 13324; //French (Mali) 
    public const ushort wdFrenchMonaco=6156;  //French (Monaco) 
    public const ushort wdFrenchReunion=8204;  //French (Reunion) 
    public const ushort wdFrenchSenegal = 10252; //French (Senegal) 
    public const ushort wdFrenchWestIndies= 7180; //French (West Indies) 
    public const ushort wdFrenchZaire=9228;  //French (Zaire) 
    public const ushort wdFrisianNetherlands =1122; //Frisian (Netherlands) 
    public const ushort wdGaelicIreland=2108;  //Gaelic (Ireland) 
    public const ushort wdGaelicScotland = 1084;  //Gaelic (Scotland) 
    public const ushort wdGalician=1110;  //Galician 
    public const ushort wdGeorgian =1079;  //Georgian 
    public const ushort wdGerman =1031;  //German 
    public const ushort wdGermanAustria =3079;  //German (Austria) 
    public const ushort wdGermanLiechtenstein=5127; //German (Liechtenstein) 
    public const ushort wdGermanLuxembourg= 4103;  //German (Luxembourg) 
    public const ushort wdGreek = 1032;  //Greek 
    public const ushort wdGujarati =1095;  //Gujarati 
    public const ushort wdHebrew =1037;  //Hebrew 
    public const ushort wdHindi =1081;  //Hindi 
    public const ushort wdHungarian=1038;  //Hungarian 
    public const ushort wdIcelandic = 1039;  //Icelandic 
    public const ushort wdIndonesian= 1057;  //Indonesian 
    public const ushort wdItalian=1040;  //Italian 
    public const ushort wdJapanese = 1041;  //Japanese 
    public const ushort wdKannada =1099;  //Kannada 
    public const ushort wdKashmiri= 1120;  //Kashmiri 
    public const ushort wdKazakh = 1087;  //Kazakh 
    public const ushort wdKhmer= 1107;  //Khmer 
    public const ushort wdKirghiz= 1088;  //Kirghiz 
    public const ushort wdKonkani=1111;  //Konkani 
    public const ushort wdKorean = 1042;  //Korean 
    /// <summary>
    /// wdLanguageNone is 0 and wdNoProofing is 1024 (0x0400, primary 0, sublanguage 1), yet both
    /// carry the No proofing label. Code that treats them as one case must test both values.
    /// </summary>
    public const ushort wdLanguageNone = 0;  //No proofing 
    public const ushort wdLao=1108;  //Lao 
    public const ushort wdLatvian= 1062;  //Latvian 
    public const ushort wdLithuanian= 1063;  //Lithuanian 
    public const ushort wdMacedonian = 1071;  //Macedonia 
    public const ushort wdMalayalam= 1100;  //Malayalam 
    public const ushort wdMalayBruneiDarussalam= 2110;  //Malay (Brunei Darussalam) 
    public const ushort wdMalaysian = 1086;  //Malaysian 
    public const ushort wdMaltese = 1082;  //Maltese 
    public const ushort wdManipuri= 1112;  //Manipuri 
    public const ushort wdMarathi =1102;  //Marathi 
    public const ushort wdMexicanSpanish= 2058;  //Spanish (Mexico) 
    public const ushort wdMongolian = 1104;  //Mongolian 
    public const ushort wdNepali= 1121;  //Nepali 
    public const ushort wdNoProofing = 1024;  //No proofing 
    public const ushort wdNorwegianBokmol= 1044;  //Norwegian (Bokmol) 
    public const ushort wdNorwegianNynorsk= 2068;  //Norwegian (Nynorsk) 
    public const ushort wdOriya =1096;  //Oriya 
    public const ushort wdPolish= 1045;  //Polish 
    public const ushort wdPortuguese=2070;  //Portuguese 
    public const ushort wdPunjabi =1094;  //Punjabi 
    public const ushort wdRhaetoRomanic = 1047;  //Rhaeto-Romanic 
    public const ushort wdRomanian =1048;  //Romanian 
    public const ushort wdRomanianMoldova= 2072;  //Romanian (Moldova) 
    public const ushort wdRussian= 1049;  //Russian 
    public const ushort wdRussianMoldova= 2073;  //Russian (Moldova) 
    public const ushort wdSamiLappish= 1083;  //Sami (Lappish) 
    public const ushort wdSanskrit=1103;  //Sanskrit 
    public const ushort wdSerbianCyrillic=3098;  //Serbian (Cyrillic) 
    public const ushort wdSerbianLatin= 2074;  //Serbian (Latin) 
    public const ushort wdSesotho =1072;  //Sesotho 
    public const ushort wdSimplifiedChinese=2052;  //Chinese (PRC) 
    public const ushort wdSindhi=1113;  //Sindhi 
    public const ushort wdSlovak= 1051;  //Slovak 
    public const ushort wdSlovenian=1060;  //Slovenian 
    public const ushort wdSorbian=1070;  //Sorbian 
    public const ushort wdSpanish =1034;  //Spanish 
    public const ushort wdSpanishArgentina=11274;  //Spanish (Argentina) 
    public const ushort wdSpanishBolivia= 16394;  //Spanish (Bolivia) 
    public const ushort wdSpanishChile = 13322;  //Spanish (Chile) 
    public const ushort wdSpanishColombia = 9226;//Spanish (Colombia) 
    public const ushort wdSpanishCostaRica=5130;  //Spanish (Costa Rica) 
    public const ushort wdSpanishDominicanRepublic=7178;  //Spanish (Dominican Republic) 
    public const ushort wdSpanishEcuador= 12298;  //Spanish (Ecuador) 
    public const ushort wdSpanishElSalvador=17418;  //Spanish (El Salvador) 
    public const ushort wdSpanishGuatemala= 4106;  //Spanish (Guatemala) 
    public const ushort wdSpanishHonduras =18442;  //Spanish (Honduras) 
    public const ushort wdSpanishModernSort= 3082;  //Spanish (Modern Sort) 
    public const ushort wdSpanishNicaragua= 19466;  //Spanish (Nicaragua) 
    public const ushort wdSpanishPanama =6154;  //Spanish (Panama) 
    public const ushort wdSpanishParaguay= 15370;  //Spanish (Paraguay) 
    public const ushort wdSpanishPeru= 10250;  //Spanish (Peru) 
    public const ushort wdSpanishPuertoRico =20490;  //Spanish (Puerto Rico) 
    public const ushort wdSpanishUruguay= 14346;  //Spanish (Uruguay) 
    public const ushort wdSpanishVenezuela=8202;  //Spanish (Venezuela) 
    /// <summary>
    /// wdSutu repeats wdSesotho's 1072, so the two cannot both be case labels in one switch, and a
    /// lookup from value back to name finds two names.
    /// </summary>
    public const ushort wdSutu= 1072;  //Sutu 
    public const ushort wdSwahili = 1089;  //Swahili 
    public const ushort wdSwedish =1053;  //Swedish 
    public const ushort wdSwedishFinland= 2077;  //Swedish (Finland) 
    public const ushort wdSwissFrench =4108;  //Swiss (French) 
    public const ushort wdSwissGerman = 2055;  //Swiss (German) 
    public const ushort wdSwissItalian = 2064;  //Swiss (Italian) 
    public const ushort wdTajik =1064;  //Tajik 
    public const ushort wdTamil =1097;  //Tamil 
    public const ushort wdTatar =1092;  //Tatar 
    public const ushort wdTelugu =1098;  //Telugu 
    public const ushort wdThai= 1054;  //Thai 
    public const ushort wdTibetan=1105;  //Tibetan 
    public const ushort wdTraditionalChinese = 1028;  //Chinese (Taiwan) 
    public const ushort wdTsonga= 1073;  //Tsonga 
    public const ushort wdTswana= 1074;  //Tswana 
    public const ushort wdTurkish= 1055;  //Turkish 
    public const ushort wdTurkmen=1090;  //Turkmen 
    public const ushort wdUkrainian = 1058;  //Ukrainian 
    public const ushort wdUrdu=1056;  //Urdu 
    public const ushort wdUzbekCyrillic= 2115;  //Uzbek (Cyrillic) 
    public const ushort wdUzbekLatin= 1091;  //Uzbek (Latin) 
    public const ushort wdVenda= 1075;  //Venda 
    public const ushort wdVietnamese= 1066;  //Vietnamese 
    public const ushort wdWelsh =1106;  //Welsh 
    public const ushort wdXhosa =1076;  //Xhosa 
    public const ushort wdZulu= 1077;  //Zulu 
  }

  /// <summary>
  /// udfrNil is the zero value, so a default or unset result reads as undefined. Values are
  /// positional bytes, so reordering the members changes what each number means.
  /// </summary>
  public enum EkUDFResultType : byte
  {
    udfrNil,        // переменная не определена
    udfrEkReportVariable,  // Числа, строки, даты, время, 
    udfrImage,     // Images
    udfrMemoryStream // MemoryStream 
  }


  /// <summary>
  /// A default ValuePair has Value 0 and a null Name, so readers of Name have to allow for null.
  /// </summary>
  public struct ValuePair
  {
    public int Value;
    public string Name;
  }

}
