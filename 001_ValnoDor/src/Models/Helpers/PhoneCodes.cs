/*
 * Holds a fixed catalogue of international dialling codes, each an ITooltipped<string> pairing a
 * code string with a display name, and offers ordered and keyed views of it plus a lookup. Every
 * entry is an auto-property with an initializer, so all of them exist before the constructor body
 * runs. The constructor then reflects over the public properties whose declared type is exactly
 * ITooltipped<string> to build three collections: a list sorted by code, a dictionary from code to
 * entry and a dictionary from entry to code. Find reads only the code-keyed dictionary and falls
 * back to a new "Unknown" entry. The collections are snapshots taken at construction and are not
 * refreshed if a property is later reassigned through its public setter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ValnoDor.ApplicationLogic.Helpers;

namespace ValnoDor.Models.Helpers
{
    /// <summary>
    /// Each instance runs its own initializers and so creates its own entry objects; an entry taken
    /// from one PhoneCodes object is a different object from the matching entry of another. Whether
    /// such entries still match as ObjectDictionary keys depends on how Tooltipped&lt;string&gt;
    /// defines equality.
    /// </summary>
    public class PhoneCodes
    {
        #region properties
        // List of country phone codes
        // North America
        public ITooltipped<string> Other { get; set; } = new Tooltipped<string>("", "None / other");
        /// <summary>
        /// Codes under the shared +1 prefix carry the area digits after a space. The string as
        /// written here, space included, is the dictionary key, so Find must be given "+1 340"
        /// exactly; "+1340", or "+1" alone, returns an "Unknown" entry because no entry holds those
        /// strings.
        /// </summary>
        public ITooltipped<string> UnitedStatesVirginIslands { get; set; } = new Tooltipped<string>("+1 340", "United States Virgin Islands");
        public ITooltipped<string> NorthernMarianaIslands { get; set; } = new Tooltipped<string>("+1 670", "Northern Mariana Islands");
        public ITooltipped<string> Guam { get; set; } = new Tooltipped<string>("+1 671", "Guam");
        public ITooltipped<string> AmericanSamoa { get; set; } = new Tooltipped<string>("+1 684", "American Samoa");
        public ITooltipped<string> PuertoRico { get; set; } = new Tooltipped<string>("+1 787", "Puerto Rico");
        /// <summary>
        /// This has the same display name as PuertoRico but a different code, so the two become
        /// separate list items and separate dictionary keys. A repeated name is harmless; a
        /// repeated code is not, because the code-keyed dictionary cannot hold it (see
        /// GetValueDictionary).
        /// </summary>
        public ITooltipped<string> PuertoRico2 { get; set; } = new Tooltipped<string>("+1 939", "Puerto Rico");
        public ITooltipped<string> Bahamas { get; set; } = new Tooltipped<string>("+1 242", "Bahamas");
        public ITooltipped<string> Barbados { get; set; } = new Tooltipped<string>("+1 246", "Barbados");
        public ITooltipped<string> Anguilla { get; set; } = new Tooltipped<string>("+1 264", "Anguilla");
        public ITooltipped<string> AntiguaandBarbuda { get; set; } = new Tooltipped<string>("+1 268", "Antigua and Barbuda");
        public ITooltipped<string> BritishVirginIslands { get; set; } = new Tooltipped<string>("+1 284", "British Virgin Islands");
        public ITooltipped<string> CaymanIslands { get; set; } = new Tooltipped<string>("+1 345", "Cayman Islands");
        public ITooltipped<string> Bermuda { get; set; } = new Tooltipped<string>("+1 441", "Bermuda");
        public ITooltipped<string> Grenada { get; set; } = new Tooltipped<string>("+1 473", "Grenada");
        public ITooltipped<string> TurksandCaicosIslands { get; set; } = new Tooltipped<string>("+1 649", "Turks and Caicos Islands");
        public ITooltipped<string> Montserrat { get; set; } = new Tooltipped<string>("+1 664", "Montserrat");
        public ITooltipped<string> SintMaarten { get; set; } = new Tooltipped<string>("+1 721", "Sint Maarten");
        public ITooltipped<string> SaintLucia { get; set; } = new Tooltipped<string>("+1 758", "Saint Lucia");
        public ITooltipped<string> Dominica { get; set; } = new Tooltipped<string>("+1 767", "Dominica");
        public ITooltipped<string> SaintVincentandtheGrenadines { get; set; } = new Tooltipped<string>("+1 784", "Saint Vincent and the Grenadines");
        public ITooltipped<string> DominicanRepublic { get; set; } = new Tooltipped<string>("+1 809", "Dominican Republic");
        /// <summary>
        /// DominicanRepublic, DominicanRepublic2 and DominicanRepublic3 differ only in code. The
        /// numeric suffix just keeps the property names distinct, and the reflection filter picks
        /// up all three.
        /// </summary>
        public ITooltipped<string> DominicanRepublic2 { get; set; } = new Tooltipped<string>("+1 829", "Dominican Republic");
        public ITooltipped<string> DominicanRepublic3 { get; set; } = new Tooltipped<string>("+1 849", "Dominican Republic");
        public ITooltipped<string> TrinidadandTobago { get; set; } = new Tooltipped<string>("+1 868", "Trinidad and Tobago");
        public ITooltipped<string> SaintKittsandNevis { get; set; } = new Tooltipped<string>("+1 869", "Saint Kitts and Nevis");
        public ITooltipped<string> Jamaica { get; set; } = new Tooltipped<string>("+1 876", "Jamaica");
        // Africa
        public ITooltipped<string> Egypt { get; set; } = new Tooltipped<string>("+20", "Egypt");
        /// <summary>
        /// Sorting is by string, not by number. In AllPhoneCodes "+20" precedes "+211", because the
        /// third characters '0' and '1' are compared first. Likewise "+269" Comoros precedes "+27"
        /// South Africa, because '6' is compared against '7' before length matters.
        /// </summary>
        public ITooltipped<string> SouthSudan { get; set; } = new Tooltipped<string>("+211", "South Sudan");
        public ITooltipped<string> Morocco { get; set; } = new Tooltipped<string>("+212", "Morocco");
        public ITooltipped<string> Algeria { get; set; } = new Tooltipped<string>("+213", "Algeria");
        public ITooltipped<string> Tunisia { get; set; } = new Tooltipped<string>("+216", "Tunisia");
        public ITooltipped<string> Libya { get; set; } = new Tooltipped<string>("+218", "Libya");
        public ITooltipped<string> Gambia { get; set; } = new Tooltipped<string>("+220", "Gambia");
        public ITooltipped<string> Senegal { get; set; } = new Tooltipped<string>("+221", "Senegal");
        public ITooltipped<string> Mauritania { get; set; } = new Tooltipped<string>("+222", "Mauritania");
        public ITooltipped<string> Mali { get; set; } = new Tooltipped<string>("+223", "Mali");
        public ITooltipped<string> Guinea { get; set; } = new Tooltipped<string>("+224", "Guinea");
        public ITooltipped<string> IvoryCoast { get; set; } = new Tooltipped<string>("+225", "Ivory Coast");
        public ITooltipped<string> BurkinaFaso { get; set; } = new Tooltipped<string>("+226", "Burkina Faso");
        public ITooltipped<string> Niger { get; set; } = new Tooltipped<string>("+227", "Niger");
        public ITooltipped<string> Togo { get; set; } = new Tooltipped<string>("+228", "Togo");
        public ITooltipped<string> Benin { get; set; } = new Tooltipped<string>("+229", "Benin");
        public ITooltipped<string> Mauritius { get; set; } = new Tooltipped<string>("+230", "Mauritius");
        public ITooltipped<string> Liberia { get; set; } = new Tooltipped<string>("+231", "Liberia");
        public ITooltipped<string> SierraLeone { get; set; } = new Tooltipped<string>("+232", "Sierra Leone");
        public ITooltipped<string> Ghana { get; set; } = new Tooltipped<string>("+233", "Ghana");
        public ITooltipped<string> Nigeria { get; set; } = new Tooltipped<string>("+234", "Nigeria");
        public ITooltipped<string> Chad { get; set; } = new Tooltipped<string>("+235", "Chad");
        public ITooltipped<string> CentralAfricanRepublic { get; set; } = new Tooltipped<string>("+236", "Central African Republic");
        public ITooltipped<string> Cameroon { get; set; } = new Tooltipped<string>("+237", "Cameroon");
        public ITooltipped<string> CapeVerde { get; set; } = new Tooltipped<string>("+238", "Cape Verde");
        public ITooltipped<string> SaoTomeandPrincipe { get; set; } = new Tooltipped<string>("+239", "São Tomé and Príncipe");
        public ITooltipped<string> EquatorialGuinea { get; set; } = new Tooltipped<string>("+240", "Equatorial Guinea");
        public ITooltipped<string> Gabon { get; set; } = new Tooltipped<string>("+241", "Gabon");
        public ITooltipped<string> RepublicoftheCongo { get; set; } = new Tooltipped<string>("+242", "Republic of the Congo");
        public ITooltipped<string> DemocraticRepublicoftheCongo { get; set; } = new Tooltipped<string>("+243", "Democratic Republic of the Congo");
        public ITooltipped<string> Angola { get; set; } = new Tooltipped<string>("+244", "Angola");
        public ITooltipped<string> GuineaBissau { get; set; } = new Tooltipped<string>("+245", "Guinea-Bissau");
        public ITooltipped<string> BritishIndianOceanTerritory { get; set; } = new Tooltipped<string>("+246", "British Indian Ocean Territory");
        public ITooltipped<string> AscensionIsland { get; set; } = new Tooltipped<string>("+247", "Ascension Island");
        public ITooltipped<string> Seychelles { get; set; } = new Tooltipped<string>("+248", "Seychelles");
        public ITooltipped<string> Sudan { get; set; } = new Tooltipped<string>("+249", "Sudan");
        public ITooltipped<string> Rwanda { get; set; } = new Tooltipped<string>("+250", "Rwanda");
        public ITooltipped<string> Ethiopia { get; set; } = new Tooltipped<string>("+251", "Ethiopia");
        public ITooltipped<string> Somalia { get; set; } = new Tooltipped<string>("+252", "Somalia");
        public ITooltipped<string> Djibouti { get; set; } = new Tooltipped<string>("+253", "Djibouti");
        public ITooltipped<string> Kenya { get; set; } = new Tooltipped<string>("+254", "Kenya");
        public ITooltipped<string> Tanzania { get; set; } = new Tooltipped<string>("+255", "Tanzania");
        /// <summary>
        /// Zanzibar's code begins with Tanzania's "+255", but keys are whole strings, so both are
        /// kept. Find("+255 24") returns this entry, while Find("+255 241") matches neither and
        /// yields "Unknown". In the sorted list the shorter "+255" comes first, as a prefix of the
        /// longer string.
        /// </summary>
        public ITooltipped<string> Zanzibar { get; set; } = new Tooltipped<string>("+255 24", "Zanzibar");
        public ITooltipped<string> Uganda { get; set; } = new Tooltipped<string>("+256", "Uganda");
        public ITooltipped<string> Burundi { get; set; } = new Tooltipped<string>("+257", "Burundi");
        public ITooltipped<string> Mozambique { get; set; } = new Tooltipped<string>("+258", "Mozambique");
        public ITooltipped<string> Zambia { get; set; } = new Tooltipped<string>("+260", "Zambia");
        public ITooltipped<string> Madagascar { get; set; } = new Tooltipped<string>("+261", "Madagascar");
        public ITooltipped<string> Reunion { get; set; } = new Tooltipped<string>("+262", "Réunion");
        /// <summary>
        /// Mayotte and Mayotte2 share a display name and the "+262" start of Réunion's code. Each
        /// of the three strings is a separate key, and in AllPhoneCodes they follow in the order
        /// "+262", "+262 269", "+262 639".
        /// </summary>
        public ITooltipped<string> Mayotte { get; set; } = new Tooltipped<string>("+262 269", "Mayotte");
        public ITooltipped<string> Mayotte2 { get; set; } = new Tooltipped<string>("+262 639", "Mayotte");
        public ITooltipped<string> Zimbabwe { get; set; } = new Tooltipped<string>("+263", "Zimbabwe");
        public ITooltipped<string> Namibia { get; set; } = new Tooltipped<string>("+264", "Namibia");
        public ITooltipped<string> Malawi { get; set; } = new Tooltipped<string>("+265", "Malawi");
        public ITooltipped<string> Lesotho { get; set; } = new Tooltipped<string>("+266", "Lesotho");
        public ITooltipped<string> Botswana { get; set; } = new Tooltipped<string>("+267", "Botswana");
        public ITooltipped<string> Swaziland { get; set; } = new Tooltipped<string>("+268", "Swaziland");
        public ITooltipped<string> Comoros { get; set; } = new Tooltipped<string>("+269", "Comoros");
        public ITooltipped<string> SouthAfrica { get; set; } = new Tooltipped<string>("+27", "South Africa");
        public ITooltipped<string> SaintHelena { get; set; } = new Tooltipped<string>("+290", "Saint Helena");
        /// <summary>
        /// This shares Saint Helena's "+290" start with one extra digit. A number such as "+290
        /// 8123" is not matched here or to Saint Helena, because Find compares whole keys only.
        /// </summary>
        public ITooltipped<string> TristandaCunha { get; set; } = new Tooltipped<string>("+290 8", "Tristan da Cunha");
        public ITooltipped<string> Eritrea { get; set; } = new Tooltipped<string>("+291", "Eritrea");
        // Europe       
        public ITooltipped<string> Aruba { get; set; } = new Tooltipped<string>("+297", "Aruba");
        public ITooltipped<string> FaroeIslands { get; set; } = new Tooltipped<string>("+298", "Faroe Islands");
        public ITooltipped<string> Greenland { get; set; } = new Tooltipped<string>("+299", "Greenland");
        public ITooltipped<string> Greece { get; set; } = new Tooltipped<string>("+30", "Greece");
        public ITooltipped<string> Netherlands { get; set; } = new Tooltipped<string>("+31", "Netherlands");
        public ITooltipped<string> Belgium { get; set; } = new Tooltipped<string>("+32", "Belgium");
        public ITooltipped<string> France { get; set; } = new Tooltipped<string>("+33", "France");
        public ITooltipped<string> Spain { get; set; } = new Tooltipped<string>("+34", "Spain");
        public ITooltipped<string> Gibraltar { get; set; } = new Tooltipped<string>("+350", "Gibraltar");
        public ITooltipped<string> Portugal { get; set; } = new Tooltipped<string>("+351", "Portugal");
        public ITooltipped<string> Luxembourg { get; set; } = new Tooltipped<string>("+352", "Luxembourg");
        public ITooltipped<string> Ireland { get; set; } = new Tooltipped<string>("+353", "Ireland");
        public ITooltipped<string> Iceland { get; set; } = new Tooltipped<string>("+354", "Iceland");
        public ITooltipped<string> Albania { get; set; } = new Tooltipped<string>("+355", "Albania");
        public ITooltipped<string> Malta { get; set; } = new Tooltipped<string>("+356", "Malta");
        public ITooltipped<string> Cyprus { get; set; } = new Tooltipped<string>("+357", "Cyprus");
        public ITooltipped<string> Finland { get; set; } = new Tooltipped<string>("+358", "Finland");
        /// <summary>
        /// This code extends Finland's "+358". Both entries stay separate keys, and the longer one
        /// sorts directly after the shorter one in AllPhoneCodes.
        /// </summary>
        public ITooltipped<string> AlandIslands { get; set; } = new Tooltipped<string>("+358 18", "Åland Islands");
        public ITooltipped<string> Bulgaria { get; set; } = new Tooltipped<string>("+359", "Bulgaria");
        public ITooltipped<string> Hungary { get; set; } = new Tooltipped<string>("+36", "Hungary");
        public ITooltipped<string> Lithuania { get; set; } = new Tooltipped<string>("+370", "Lithuania");
        public ITooltipped<string> Latvia { get; set; } = new Tooltipped<string>("+371", "Latvia");
        public ITooltipped<string> Estonia { get; set; } = new Tooltipped<string>("+372", "Estonia");
        public ITooltipped<string> Moldova { get; set; } = new Tooltipped<string>("+373", "Moldova");
        /// <summary>
        /// Transnistria and Transnistria2 each add one digit after Moldova's "+373" and share a
        /// display name. They sort as "+373", "+373 2", "+373 5" in the list.
        /// </summary>
        public ITooltipped<string> Transnistria { get; set; } = new Tooltipped<string>("+373 2", "Transnistria");
        public ITooltipped<string> Transnistria2 { get; set; } = new Tooltipped<string>("+373 5", "Transnistria");
        public ITooltipped<string> Armenia { get; set; } = new Tooltipped<string>("+374", "Armenia");
        /// <summary>
        /// NagornoKarabakh and NagornoKarabakh2 extend Armenia's "+374" with two digits each. The
        /// three strings are distinct, so the code-keyed dictionary accepts them all.
        /// </summary>
        public ITooltipped<string> NagornoKarabakh { get; set; } = new Tooltipped<string>("+374 47", "Nagorno-Karabakh");
        public ITooltipped<string> NagornoKarabakh2 { get; set; } = new Tooltipped<string>("+374 97", "Nagorno-Karabakh");
        public ITooltipped<string> Belarus { get; set; } = new Tooltipped<string>("+375", "Belarus");
        public ITooltipped<string> Andorra { get; set; } = new Tooltipped<string>("+376", "Andorra");
        public ITooltipped<string> Monaco { get; set; } = new Tooltipped<string>("+377", "Monaco");
        public ITooltipped<string> SanMarino { get; set; } = new Tooltipped<string>("+378", "San Marino");
        public ITooltipped<string> VaticanCity { get; set; } = new Tooltipped<string>("+379", "Vatican City");
        public ITooltipped<string> Ukraine { get; set; } = new Tooltipped<string>("+380", "Ukraine");
        public ITooltipped<string> Serbia { get; set; } = new Tooltipped<string>("+381", "Serbia");
        public ITooltipped<string> Montenegro { get; set; } = new Tooltipped<string>("+382", "Montenegro");
        public ITooltipped<string> Kosovo { get; set; } = new Tooltipped<string>("+383", "Kosovo");
        public ITooltipped<string> Croatia { get; set; } = new Tooltipped<string>("+385", "Croatia");
        public ITooltipped<string> Slovenia { get; set; } = new Tooltipped<string>("+386", "Slovenia");
        public ITooltipped<string> BosniaandHerzegovina { get; set; } = new Tooltipped<string>("+387", "Bosnia and Herzegovina");
        public ITooltipped<string> Macedonia { get; set; } = new Tooltipped<string>("+389", "Macedonia");
        public ITooltipped<string> Italy { get; set; } = new Tooltipped<string>("+39", "Italy");
        /// <summary>
        /// VaticanCity2 starts with Italy's "+39", while VaticanCity above uses "+379", and both
        /// carry the tooltip "Vatican City". String ordering puts "+379" before "+39", since '7' is
        /// compared against '9'. It also puts "+39 06 698" after "+39", so the two Vatican entries
        /// are not adjacent in AllPhoneCodes.
        /// </summary>
        public ITooltipped<string> VaticanCity2 { get; set; } = new Tooltipped<string>("+39 06 698", "Vatican City");
        public ITooltipped<string> Romania { get; set; } = new Tooltipped<string>("+40", "Romania");
        public ITooltipped<string> Switzerland { get; set; } = new Tooltipped<string>("+41", "Switzerland");
        public ITooltipped<string> CzechRepublic { get; set; } = new Tooltipped<string>("+420", "Czech Republic");
        public ITooltipped<string> Slovakia { get; set; } = new Tooltipped<string>("+421", "Slovakia");
        public ITooltipped<string> Liechtenstein { get; set; } = new Tooltipped<string>("+423", "Liechtenstein");
        public ITooltipped<string> Austria { get; set; } = new Tooltipped<string>("+43", "Austria");
        public ITooltipped<string> UnitedKingdom { get; set; } = new Tooltipped<string>("+44", "United Kingdom");
        /// <summary>
        /// Guernsey, Jersey and Isle of Man extend "+44". Find does no prefix matching, so a full
        /// number such as "+44 1481 123456" resolves neither to Guernsey nor to the United Kingdom;
        /// it comes back as a new "Unknown" entry.
        /// </summary>
        public ITooltipped<string> Guernsey { get; set; } = new Tooltipped<string>("+44 1481", "Guernsey");
        public ITooltipped<string> Jersey { get; set; } = new Tooltipped<string>("+44 1534", "Jersey");
        public ITooltipped<string> IsleofMan { get; set; } = new Tooltipped<string>("+44 1624", "Isle of Man");
        public ITooltipped<string> Denmark { get; set; } = new Tooltipped<string>("+45", "Denmark");
        public ITooltipped<string> Sweden { get; set; } = new Tooltipped<string>("+46", "Sweden");
        public ITooltipped<string> Norway { get; set; } = new Tooltipped<string>("+47", "Norway");
        /// <summary>
        /// This extends Norway's "+47". Both strings are distinct keys, and Find("+47 79") returns
        /// this entry rather than Norway's.
        /// </summary>
        public ITooltipped<string> SvalbardandJanMayen { get; set; } = new Tooltipped<string>("+47 79", "Svalbard and Jan Mayen");
        public ITooltipped<string> Poland { get; set; } = new Tooltipped<string>("+48", "Poland");
        public ITooltipped<string> Germany { get; set; } = new Tooltipped<string>("+49", "Germany");
        // South America
        public ITooltipped<string> FalklandIslands { get; set; } = new Tooltipped<string>("+500", "Falkland Islands");
        public ITooltipped<string> Belize { get; set; } = new Tooltipped<string>("+501", "Belize");
        public ITooltipped<string> Guatemala { get; set; } = new Tooltipped<string>("+502", "Guatemala");
        public ITooltipped<string> ElSalvador { get; set; } = new Tooltipped<string>("+503", "El Salvador");
        public ITooltipped<string> Honduras { get; set; } = new Tooltipped<string>("+504", "Honduras");
        public ITooltipped<string> Nicaragua { get; set; } = new Tooltipped<string>("+505", "Nicaragua");
        public ITooltipped<string> CostaRica { get; set; } = new Tooltipped<string>("+506", "Costa Rica");
        public ITooltipped<string> Panama { get; set; } = new Tooltipped<string>("+507", "Panama");
        public ITooltipped<string> SaintPierreandMiquelon { get; set; } = new Tooltipped<string>("+508", "Saint-Pierre and Miquelon");
        public ITooltipped<string> Haiti { get; set; } = new Tooltipped<string>("+509", "Haiti");
        public ITooltipped<string> Peru { get; set; } = new Tooltipped<string>("+51", "Peru");
        public ITooltipped<string> Mexico { get; set; } = new Tooltipped<string>("+52", "Mexico");
        public ITooltipped<string> Cuba { get; set; } = new Tooltipped<string>("+53", "Cuba");
        public ITooltipped<string> Argentina { get; set; } = new Tooltipped<string>("+54", "Argentina");
        public ITooltipped<string> Brazil { get; set; } = new Tooltipped<string>("+55", "Brazil");
        public ITooltipped<string> Chile { get; set; } = new Tooltipped<string>("+56", "Chile");
        public ITooltipped<string> Colombia { get; set; } = new Tooltipped<string>("+57", "Colombia");
        public ITooltipped<string> Venezuela { get; set; } = new Tooltipped<string>("+58", "Venezuela");
        public ITooltipped<string> Guadeloupe { get; set; } = new Tooltipped<string>("+590", "Guadeloupe");
        public ITooltipped<string> Bolivia { get; set; } = new Tooltipped<string>("+591", "Bolivia");
        public ITooltipped<string> Guyana { get; set; } = new Tooltipped<string>("+592", "Guyana");
        public ITooltipped<string> Ecuador { get; set; } = new Tooltipped<string>("+593", "Ecuador");
        public ITooltipped<string> FrenchGuiana { get; set; } = new Tooltipped<string>("+594", "French Guiana");
        public ITooltipped<string> Paraguay { get; set; } = new Tooltipped<string>("+595", "Paraguay");
        public ITooltipped<string> Martinique { get; set; } = new Tooltipped<string>("+596", "Martinique");
        public ITooltipped<string> Suriname { get; set; } = new Tooltipped<string>("+597", "Suriname");
        public ITooltipped<string> Uruguay { get; set; } = new Tooltipped<string>("+598", "Uruguay");
        /// <summary>
        /// The "+599" entries exist only with a digit after the space, and no entry holds the bare
        /// "+599". Find("+599") therefore returns an "Unknown" entry, not any of these four.
        /// </summary>
        public ITooltipped<string> SintEustatius { get; set; } = new Tooltipped<string>("+599 3", "Sint Eustatius");
        public ITooltipped<string> Saba { get; set; } = new Tooltipped<string>("+599 4", "Saba");
        public ITooltipped<string> Bonaire { get; set; } = new Tooltipped<string>("+599 7", "Bonaire");
        public ITooltipped<string> Curacao { get; set; } = new Tooltipped<string>("+599 9", "Curaçao");
        // Asia        
        public ITooltipped<string> Malaysia { get; set; } = new Tooltipped<string>("+60", "Malaysia");
        // Oceania        
        public ITooltipped<string> Australia { get; set; } = new Tooltipped<string>("+61", "Australia");
        /// <summary>
        /// The Cocos and Christmas Island codes contain two spaces each. The key is the whole
        /// string, so a caller must reproduce both spaces for Find to hit.
        /// </summary>
        public ITooltipped<string> CocosIslands { get; set; } = new Tooltipped<string>("+61 8 9162", "Cocos Islands");
        public ITooltipped<string> ChristmasIsland { get; set; } = new Tooltipped<string>("+61 8 9164", "Christmas Island");
        // Asia
        public ITooltipped<string> Indonesia { get; set; } = new Tooltipped<string>("+62", "Indonesia");
        /// <summary>
        /// Headings such as Asia and Oceania alternate around here, but where a property is
        /// declared has no effect on AllPhoneCodes, which is re-sorted by code. Type.GetProperties
        /// does not promise declaration order in any case.
        /// </summary>
        public ITooltipped<string> Philippines { get; set; } = new Tooltipped<string>("+63", "Philippines");
        // Oceania
        public ITooltipped<string> NewZealand { get; set; } = new Tooltipped<string>("+64", "New Zealand");
        // Asia
        public ITooltipped<string> Singapore { get; set; } = new Tooltipped<string>("+65", "Singapore");
        public ITooltipped<string> Thailand { get; set; } = new Tooltipped<string>("+66", "Thailand");
        // Oceania
        public ITooltipped<string> EastTimor { get; set; } = new Tooltipped<string>("+670", "East Timor");
        public ITooltipped<string> AustralianExternalTerritories { get; set; } = new Tooltipped<string>("+672", "Australian External Territories");
        /// <summary>
        /// This extends "+672" of AustralianExternalTerritories by one digit. Both remain separate
        /// entries, with the shorter code first in the sorted list.
        /// </summary>
        public ITooltipped<string> NorfolkIsland { get; set; } = new Tooltipped<string>("+672 3", "Norfolk Island");
        // Asia
        public ITooltipped<string> Brunei { get; set; } = new Tooltipped<string>("+673", "Brunei");
        // Oceania
        public ITooltipped<string> Nauru { get; set; } = new Tooltipped<string>("+674", "Nauru");
        public ITooltipped<string> PapuaNewGuinea { get; set; } = new Tooltipped<string>("+675", "Papua New Guinea");
        public ITooltipped<string> Tonga { get; set; } = new Tooltipped<string>("+676", "Tonga");
        public ITooltipped<string> SolomonIslands { get; set; } = new Tooltipped<string>("+677", "Solomon Islands");
        public ITooltipped<string> Vanuatu { get; set; } = new Tooltipped<string>("+678", "Vanuatu");
        public ITooltipped<string> Fiji { get; set; } = new Tooltipped<string>("+679", "Fiji");
        public ITooltipped<string> Palau { get; set; } = new Tooltipped<string>("+680", "Palau");
        public ITooltipped<string> WallisandFutuna { get; set; } = new Tooltipped<string>("+681", "Wallis and Futuna");
        public ITooltipped<string> CookIslands { get; set; } = new Tooltipped<string>("+682", "Cook Islands");
        public ITooltipped<string> Niue { get; set; } = new Tooltipped<string>("+683", "Niue");
        public ITooltipped<string> Samoa { get; set; } = new Tooltipped<string>("+685", "Samoa");
        public ITooltipped<string> Kiribati { get; set; } = new Tooltipped<string>("+686", "Kiribati");
        public ITooltipped<string> NewCaledonia { get; set; } = new Tooltipped<string>("+687", "New Caledonia");
        public ITooltipped<string> Tuvalu { get; set; } = new Tooltipped<string>("+688", "Tuvalu");
        public ITooltipped<string> FrenchPolynesia { get; set; } = new Tooltipped<string>("+689", "French Polynesia");
        public ITooltipped<string> Tokelau { get; set; } = new Tooltipped<string>("+690", "Tokelau");
        public ITooltipped<string> FederatedStatesofMicronesia { get; set; } = new Tooltipped<string>("+691", "Federated States of Micronesia");
        public ITooltipped<string> MarshallIslands { get; set; } = new Tooltipped<string>("+692", "Marshall Islands");
        //Asia
        public ITooltipped<string> Japan { get; set; } = new Tooltipped<string>("+81", "Japan");
        public ITooltipped<string> SouthKorea { get; set; } = new Tooltipped<string>("+82", "South Korea");
        public ITooltipped<string> Vietnam { get; set; } = new Tooltipped<string>("+84", "Vietnam");
        public ITooltipped<string> NorthKorea { get; set; } = new Tooltipped<string>("+850", "North Korea");
        public ITooltipped<string> HongKong { get; set; } = new Tooltipped<string>("+852", "Hong Kong");
        public ITooltipped<string> Macau { get; set; } = new Tooltipped<string>("+853", "Macau");
        public ITooltipped<string> Cambodia { get; set; } = new Tooltipped<string>("+855", "Cambodia");
        public ITooltipped<string> Laos { get; set; } = new Tooltipped<string>("+856", "Laos");        
        public ITooltipped<string> China { get; set; } = new Tooltipped<string>("+86", "China");        
        public ITooltipped<string> Bangladesh { get; set; } = new Tooltipped<string>("+880", "Bangladesh");       
        public ITooltipped<string> Taiwan { get; set; } = new Tooltipped<string>("+886", "Taiwan");
        public ITooltipped<string> Turkey { get; set; } = new Tooltipped<string>("+90", "Turkey");
        /// <summary>
        /// This extends Turkey's "+90". Find("+90 392") returns this entry and Find("+90") returns
        /// Turkey; there is no fallback between them.
        /// </summary>
        public ITooltipped<string> NorthernCyprus { get; set; } = new Tooltipped<string>("+90 392", "Northern Cyprus");
        public ITooltipped<string> India { get; set; } = new Tooltipped<string>("+91", "India");
        public ITooltipped<string> Pakistan { get; set; } = new Tooltipped<string>("+92", "Pakistan");
        /// <summary>
        /// AzadKashmir is declared before GilgitBaltistan, yet its code "+92 582" sorts after "+92
        /// 581". AllPhoneCodes therefore lists GilgitBaltistan first, because ordering follows the
        /// codes and not the declarations.
        /// </summary>
        public ITooltipped<string> AzadKashmir { get; set; } = new Tooltipped<string>("+92 582", "Azad Kashmir");
        public ITooltipped<string> GilgitBaltistan { get; set; } = new Tooltipped<string>("+92 581", "Gilgit Baltistan");
        public ITooltipped<string> Afghanistan { get; set; } = new Tooltipped<string>("+93", "Afghanistan");
        public ITooltipped<string> SriLanka { get; set; } = new Tooltipped<string>("+94", "Sri Lanka");        
        public ITooltipped<string> Myanmar { get; set; } = new Tooltipped<string>("+95", "Myanmar");        
        public ITooltipped<string> Maldives { get; set; } = new Tooltipped<string>("+960", "Maldives");        
        public ITooltipped<string> Lebanon { get; set; } = new Tooltipped<string>("+961", "Lebanon");
        public ITooltipped<string> Jordan { get; set; } = new Tooltipped<string>("+962", "Jordan");
        public ITooltipped<string> Syria { get; set; } = new Tooltipped<string>("+963", "Syria");
        public ITooltipped<string> Iraq { get; set; } = new Tooltipped<string>("+964", "Iraq");
        public ITooltipped<string> Kuwait { get; set; } = new Tooltipped<string>("+965", "Kuwait");
        public ITooltipped<string> SaudiArabia { get; set; } = new Tooltipped<string>("+966", "Saudi Arabia");
        public ITooltipped<string> Yemen { get; set; } = new Tooltipped<string>("+967", "Yemen");
        public ITooltipped<string> Oman { get; set; } = new Tooltipped<string>("+968", "Oman");
        public ITooltipped<string> Palestine { get; set; } = new Tooltipped<string>("+970", "Palestine");
        public ITooltipped<string> UnitedArabEmirates { get; set; } = new Tooltipped<string>("+971", "United Arab Emirates");
        public ITooltipped<string> Israel { get; set; } = new Tooltipped<string>("+972", "Israel");
        public ITooltipped<string> Bahrain { get; set; } = new Tooltipped<string>("+973", "Bahrain");
        public ITooltipped<string> Qatar { get; set; } = new Tooltipped<string>("+974", "Qatar");
        public ITooltipped<string> Bhutan { get; set; } = new Tooltipped<string>("+975", "Bhutan");
        public ITooltipped<string> Mongolia { get; set; } = new Tooltipped<string>("+976", "Mongolia");
        public ITooltipped<string> Nepal { get; set; } = new Tooltipped<string>("+977", "Nepal");
        public ITooltipped<string> Iran { get; set; } = new Tooltipped<string>("+98", "Iran");
        public ITooltipped<string> Tajikistan { get; set; } = new Tooltipped<string>("+992", "Tajikistan");
        public ITooltipped<string> Turkmenistan { get; set; } = new Tooltipped<string>("+993", "Turkmenistan");
        public ITooltipped<string> Azerbaijan { get; set; } = new Tooltipped<string>("+994", "Azerbaijan");
        public ITooltipped<string> Georgia { get; set; } = new Tooltipped<string>("+995", "Georgia");
        /// <summary>
        /// SouthOssetia and Abkhazia extend Georgia's "+995" with two digits each. The three codes
        /// are distinct keys and sort as "+995", "+995 34", "+995 44".
        /// </summary>
        public ITooltipped<string> SouthOssetia { get; set; } = new Tooltipped<string>("+995 34", "South Ossetia");
        public ITooltipped<string> Abkhazia { get; set; } = new Tooltipped<string>("+995 44", "Abkhazia");
        public ITooltipped<string> Kyrgyzstan { get; set; } = new Tooltipped<string>("+996", "Kyrgyzstan");        
        /// <summary>
        /// Any new entry must be a public property declared with type ITooltipped&lt;string&gt;
        /// exactly, or the reflection filter skips it. A property typed Tooltipped&lt;string&gt;, a
        /// non-public one, or one declared only in a derived class is left out, since the filter
        /// reads typeof(PhoneCodes). A public static property of this type would be included.
        /// </summary>
        public ITooltipped<string> Uzbekistan { get; set; } = new Tooltipped<string>("+998", "Uzbekistan");
        #endregion

        #region list of all country phone codes
        /// <summary>
        /// This list is built once in the constructor and has no setter. The List object itself can
        /// still be modified by callers, and such changes do not reach ValueDictionary or
        /// ObjectDictionary.
        /// </summary>
        public List<ITooltipped<string>> AllPhoneCodes { get; }
        #endregion

        #region reverse dictionaries
        //PhoneCode as string is key, it is faster to get the country name
        public IDictionary<string, ITooltipped<string>> ValueDictionary { get; }
        //PhoneCodestring as object is key, it is faster to get the country's ITooltipped
        public IDictionary<ITooltipped<string>, string> ObjectDictionary { get; }
        #endregion

        #region constructor
        /// <summary>
        /// Property initializers run before this body, so every entry is already non-null when
        /// reflection reads it. Each of the three getters reflects independently and calls
        /// GetValue(this) on the same properties, so the list and both dictionaries hold the same
        /// object references. If any getter throws, for example on a duplicate code, construction
        /// fails and no instance exists.
        /// </summary>
        public PhoneCodes()
        {
            // The list is sorted by code and includes Other first. It does not depend on the
            // dictionaries, so the three assignments could run in any order without changing the
            // results.
            AllPhoneCodes = GetAllPropertiesAsToolTipped();
            // Find depends on this assignment; it is what makes Find usable as soon as the
            // constructor returns.
            ValueDictionary = GetValueDictionary();
            // The entry-to-code direction is built last. It has the same entries as the list and
            // the code-keyed dictionary, because the same property filter is used.
            ObjectDictionary = GetObjectDictionary();
        }
        #endregion

        #region getters for country phone code dictionaries
        /// <summary>
        /// Here the key is the entry object and the value is its code. ToDictionary throws on any
        /// key it deems a duplicate, and which entries count as the same key depends on how
        /// Tooltipped&lt;string&gt; implements Equals and GetHashCode.
        /// </summary>
        private IDictionary<ITooltipped<string>, string> GetObjectDictionary()
        {
            // GetValue is called twice per property, once for the key and once for the value. For
            // these auto-properties both calls return the same stored instance, so each key maps
            // to its own code.
            return typeof(PhoneCodes).GetProperties()
                .Where(prop => prop.PropertyType == typeof(ITooltipped<string>))
                // as ITooltipped is an interface we use: 'as ITooltipped<string>'to get instance
                .ToDictionary(key => key.GetValue(this) as ITooltipped<string>, name => (name.GetValue(this) as ITooltipped<string>).Value)
                .ToSortedDictionary();
        }

        /// <summary>
        /// The keys are the entries' Value strings. ToDictionary throws ArgumentException when two
        /// entries have equal Values, which makes the constructor fail. Two entries may share a
        /// display name, as PuertoRico and PuertoRico2 do, but a new entry reusing an existing code
        /// string would break construction.
        /// </summary>
        private IDictionary<string, ITooltipped<string>> GetValueDictionary()
        {
            // The result of ToDictionary is passed through ToSortedDictionary from the helpers
            // namespace before being returned. That returned dictionary is the one Find queries.
            return typeof(PhoneCodes).GetProperties()
                .Where(prop => prop.PropertyType == typeof(ITooltipped<string>))
                // as ITooltipped is an interface we use: 'as ITooltipped<string>' to get instance
                .ToDictionary(key => (key.GetValue(this) as ITooltipped<string>).Value, name => name.GetValue(this) as ITooltipped<string>)
                .ToSortedDictionary();
        }
        #endregion

        /// <summary>
        /// This uses the same filter as the dictionary getters. Sorting is by Value with the
        /// default string comparer, and Type.GetProperties gives no fixed order, so without OrderBy
        /// the list order would rest on reflection.
        /// </summary>
        private List<ITooltipped<string>> GetAllPropertiesAsToolTipped()
        {
            // need OrderBy cause some countries have same international phone code
            return typeof(PhoneCodes)
                .GetProperties()
                .Where(prop => prop.PropertyType == typeof(ITooltipped<string>))
                .Select(prop => prop.GetValue(this) as ITooltipped<string>).OrderBy(x => x.Value).ToList();
        }

        /// <summary>
        /// This is an exact-key lookup by code. For example, Find("+44") returns the UnitedKingdom
        /// instance held by this object, while Find("+44 20") returns a new Tooltipped built from
        /// "+44 20" and "Unknown". That fallback is created on every miss and is never added to the
        /// list or the dictionaries.
        /// </summary>
        public ITooltipped<string> Find(string val)
        {
            // Standard .NET dictionary lookups reject a null key. Mapping null to "" avoids that
            // and makes a null search land on the Other entry, whose code is the empty string.
            if (val == null)
                val = "";
            // A hit returns the stored instance itself, so the caller can compare it by reference
            // with the matching property of this object or look it up in ObjectDictionary.
            if (ValueDictionary.ContainsKey(val))
                return ValueDictionary[val];

            // An unmatched search, including one with different spacing, gets a fresh entry that
            // keeps the searched string as given. Two misses for the same string therefore yield
            // two distinct objects.
            return new Tooltipped<string>(val, "Unknown");
        }
    }
}
