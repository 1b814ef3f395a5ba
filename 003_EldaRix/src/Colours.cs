/*
 * Holds a fixed palette of 221 named RGB colours as static Color fields built by fromhex from
 * 32-bit hex literals, plus ColourList, an array of the same colours in alphabetical order. The
 * Colour enum lists the same names in the same order, so its numeric value indexes ColourList.
 * GetClosestNamedColour scans that array and returns the entry at the smallest straight-line
 * distance in RGB space from any input, ignoring alpha. All of it is set up by static initialisers
 * that run in the order written, so the fields must be set before the array that copies them.
 */
using System;
using System.Drawing;

namespace EldaRix
{
    public static class Colours
    {
        /// <summary>
        /// Member N names the colour at ColourList[N]. For example, (int)Colour.Black is 12 and
        /// ColourList[12] is Black. Nothing links the two automatically, so when adding or removing
        /// a colour, keep the enum, the fields and the array in the same order.
        /// </summary>
        public enum Colour
        {
            AliceBlue,
            AlizarinCrimson,
            Amaranth,
            Amber,
            Amethyst,
            Apricot,
            Aquamarine,
            Asparagus,
            Azure,
            BabyBlue,
            Beige,
            Bistre,
            Black,
            Blue,
            BondiBlue,
            Brass,
            BrightGreen,
            BrightTurquoise,
            BrightViolet,
            Bronze,
            Brown,
            Buff,
            Burgundy,
            BurntOrange,
            BurntSienna,
            BurntUmber,
            CamouflageGreen,
            CaputMortuum,
            Cardinal,
            Carmine,
            Carnation,
            CarrotOrange,
            Celadon,
            Cerise,
            Cerulean,
            CeruleanBlue,
            Chartreuse,
            ChartreuseYellow,
            Chestnut,
            Chocolate,
            Cinnabar,
            Cinnamon,
            Cobalt,
            Copper,
            Coral,
            CoralRed,
            Corn,
            CornflowerBlue,
            Cream,
            Crimson,
            Cyan,
            DarkBlue,
            DarkBrown,
            DarkCerulean,
            DarkChestnut,
            DarkCoral,
            DarkGoldenrod,
            DarkGreen,
            DarkIndigo,
            DarkKhaki,
            DarkOlive,
            DarkPastelGreen,
            DarkPeach,
            DarkPink,
            DarkSalmon,
            DarkScarlet,
            DarkSlateGray,
            DarkSpringGreen,
            DarkTan,
            DarkTangerine,
            DarkTeaGreen,
            DarkTerracotta,
            DarkTurquoise,
            DarkViolet,
            Denim,
            DodgerBlue,
            Ecru,
            Eggplant,
            Emerald,
            FaluRed,
            FernGreen,
            Flax,
            ForestGreen,
            FrenchRose,
            Gamboge,
            Gold,
            Goldenrod,
            GrayTeaGreen,
            Green,
            GreenYellow,
            Grey,
            GreyAsparagus,
            Harlequin,
            Heliotrope,
            HollywoodCerise,
            HotMagenta,
            HotPink,
            Indigo,
            InternationalKleinBlue,
            InternationalOrange,
            Ivory,
            Jade,
            Khaki,
            KhakiX11,
            Lavender,
            LavenderBlue,
            LavenderBlush,
            LavenderGrey,
            LavenderMagenta,
            LavenderPink,
            LavenderPurple,
            LavenderRose,
            Lemon,
            LemonChiffon,
            Lilac,
            Lime,
            Linen,
            Magenta,
            Malachite,
            Maroon,
            Mauve,
            MediumCarmine,
            MediumPurple,
            MidnightBlue,
            MintGreen,
            MossGreen,
            MountbattenPink,
            Mustard,
            NavajoWhite,
            NavyBlue,
            Ochre,
            OldGold,
            OldLace,
            OldLavender,
            OldRose,
            Olive,
            OliveDrab,
            Olivine,
            Orange,
            OrangePeel,
            OrangeWeb,
            Orchid,
            PaleBlue,
            PaleBrown,
            PaleChestnut,
            PaleCornflowerBlue,
            PaleMagenta,
            PaleMauve,
            PalePink,
            PaleRedViolet,
            PaleSandyBrown,
            PapayaWhip,
            PastelGreen,
            PastelPink,
            Peach,
            PeachOrange,
            PeachYellow,
            Pear,
            PersianBlue,
            PersianGreen,
            PersianIndigo,
            PersianPink,
            PersianRed,
            PersianRose,
            Persimmon,
            PineGreen,
            Pink,
            PinkOrange,
            PowderBlue,
            PrussianBlue,
            Puce,
            Pumpkin,
            Purple,
            RawUmber,
            Red,
            RedViolet,
            RobinEggBlue,
            Rose,
            RoyalBlue,
            Russet,
            Rust,
            SafetyOrange,
            Saffron,
            Salmon,
            SandyBrown,
            Sangria,
            Sapphire,
            Scarlet,
            SchoolBusYellow,
            SeaGreen,
            Seashell,
            SelectiveYellow,
            Sepia,
            ShockingPink,
            Silver,
            SlateGrey,
            Smalt,
            SpringGreen,
            SteelBlue,
            SwampGreen,
            Tan,
            Tangerine,
            TangerineYellow,
            Taupe,
            Tawny,
            TeaGreen,
            Teal,
            Terracotta,
            Thistle,
            Turquoise,
            TyrianPurple,
            Ultramarine,
            Vermilion,
            Violet,
            VioletEggplant,
            Viridian,
            Wheat,
            White,
            Wisteria,
            Yellow,
            Zinnwaldite
        }


        /// <summary>
        /// Eleven broad colour groups; nothing in this class maps a Colour or a Color to a Shade.
        /// </summary>
        public enum Shade
        {
            White,
            Pink,
            Red,
            Orange,
            Brown,
            Yellow,
            Grey,
            Green,
            Cyan,
            Blue,
            Violet
        }


        // Alphabetically ordered colours.

        public static Color AliceBlue = fromhex(0xFFF0F8FF);
        /// <summary>
        /// fromhex keeps the low three bytes: 0xE3, 0x26 and 0x36 give R 227, G 38, B 54. The
        /// leading 0xFF is dropped, and alpha comes out as 255 anyway.
        /// </summary>
        public static Color AlizarinCrimson = fromhex(0xFFE32636);
        public static Color Amaranth = fromhex(0xFFE52B50);
        public static Color Amber = fromhex(0xFFFFBF00);
        public static Color Amethyst = fromhex(0xFF9966CC);
        public static Color Apricot = fromhex(0xFFFBCEB1);
        public static Color Aquamarine = fromhex(0xFF7FFFD4);
        public static Color Asparagus = fromhex(0xFF7BA05B);
        public static Color Azure = fromhex(0xFF007FFF);
        public static Color BabyBlue = fromhex(0xFFE0FFFF);
        public static Color Beige = fromhex(0xFFF5F5DC);
        public static Color Bistre = fromhex(0xFF3D2B1F);
        /// <summary>
        /// All channels are 0, so a pure black input matches this entry at distance 0.
        /// </summary>
        public static Color Black = fromhex(0xFF000000);
        /// <summary>
        /// Gives (0, 0, 255). These fields are separate from the System.Drawing.Color members of
        /// the same names, and inside this class a bare Blue, Green or Red means the field here.
        /// </summary>
        public static Color Blue = fromhex(0xFF0000FF);
        public static Color BondiBlue = fromhex(0xFF0095B6);
        public static Color Brass = fromhex(0xFFB5A642);
        public static Color BrightGreen = fromhex(0xFF66FF00);
        public static Color BrightTurquoise = fromhex(0xFF08E8DE);
        public static Color BrightViolet = fromhex(0xFFCD00CD);
        public static Color Bronze = fromhex(0xFFCD7F32);
        public static Color Brown = fromhex(0xFF964B00);
        public static Color Buff = fromhex(0xFFF0DC82);
        public static Color Burgundy = fromhex(0xFF900020);
        public static Color BurntOrange = fromhex(0xFFCC5500);
        public static Color BurntSienna = fromhex(0xFFE97451);
        public static Color BurntUmber = fromhex(0xFF8A3324);
        public static Color CamouflageGreen = fromhex(0xFF78866B);
        public static Color CaputMortuum = fromhex(0xFF592720);
        public static Color Cardinal = fromhex(0xFFC41E3A);
        public static Color Carmine = fromhex(0xFF960018);
        public static Color Carnation = fromhex(0xFFF95A61);
        public static Color CarrotOrange = fromhex(0xFFED9121);
        public static Color Celadon = fromhex(0xFFACE1AF);
        public static Color Cerise = fromhex(0xFFDE3163);
        public static Color Cerulean = fromhex(0xFF007BA7);
        public static Color CeruleanBlue = fromhex(0xFF2A52BE);
        public static Color Chartreuse = fromhex(0xFF7FFF00);
        public static Color ChartreuseYellow = fromhex(0xFFDFFF00);
        public static Color Chestnut = fromhex(0xFFCD5C5C);
        public static Color Chocolate = fromhex(0xFF7B3F00);
        public static Color Cinnabar = fromhex(0xFFE34234);
        public static Color Cinnamon = fromhex(0xFFD2691E);
        public static Color Cobalt = fromhex(0xFF0047AB);
        public static Color Copper = fromhex(0xFFB87333);
        public static Color Coral = fromhex(0xFFFF7F50);
        public static Color CoralRed = fromhex(0xFFFF4040);
        public static Color Corn = fromhex(0xFFFBEC5D);
        public static Color CornflowerBlue = fromhex(0xFF6495ED);
        public static Color Cream = fromhex(0xFFFFFDD0);
        public static Color Crimson = fromhex(0xFFDC143C);
        public static Color Cyan = fromhex(0xFF00FFFF);
        public static Color DarkBlue = fromhex(0xFF0000C8);
        public static Color DarkBrown = fromhex(0xFF654321);
        public static Color DarkCerulean = fromhex(0xFF08457E);
        public static Color DarkChestnut = fromhex(0xFF986960);
        public static Color DarkCoral = fromhex(0xFFCD5B45);
        public static Color DarkGoldenrod = fromhex(0xFFB8860B);
        /// <summary>
        /// Gives (1, 50, 32), which differs from Color.DarkGreen (0, 100, 0), so the same name
        /// yields different colours from the two sources.
        /// </summary>
        public static Color DarkGreen = fromhex(0xFF013220);
        public static Color DarkIndigo = fromhex(0xFF310062);
        public static Color DarkKhaki = fromhex(0xFFBDB76B);
        public static Color DarkOlive = fromhex(0xFF556832);
        public static Color DarkPastelGreen = fromhex(0xFF03C03C);
        public static Color DarkPeach = fromhex(0xFFFFDAB9);
        public static Color DarkPink = fromhex(0xFFE75480);
        public static Color DarkSalmon = fromhex(0xFFE9967A);
        public static Color DarkScarlet = fromhex(0xFF560319);
        public static Color DarkSlateGray = fromhex(0xFF2F4F4F);
        public static Color DarkSpringGreen = fromhex(0xFF177245);
        public static Color DarkTan = fromhex(0xFF918151);
        public static Color DarkTangerine = fromhex(0xFFFFA812);
        public static Color DarkTeaGreen = fromhex(0xFFBADBAD);
        public static Color DarkTerracotta = fromhex(0xFFCC4E5C);
        public static Color DarkTurquoise = fromhex(0xFF116062);
        public static Color DarkViolet = fromhex(0xFF423189);
        public static Color Denim = fromhex(0xFF1560BD);
        public static Color DodgerBlue = fromhex(0xFF1E90FF);
        public static Color Ecru = fromhex(0xFFC2B280);
        public static Color Eggplant = fromhex(0xFF990066);
        public static Color Emerald = fromhex(0xFF50C878);
        public static Color FaluRed = fromhex(0xFF801818);
        public static Color FernGreen = fromhex(0xFF4F7942);
        public static Color Flax = fromhex(0xFFEEDC82);
        public static Color ForestGreen = fromhex(0xFF228B22);
        public static Color FrenchRose = fromhex(0xFFF64A8A);
        public static Color Gamboge = fromhex(0xFFE49B0F);
        public static Color Gold = fromhex(0xFFFFD700);
        public static Color Goldenrod = fromhex(0xFFDAA520);
        public static Color GrayTeaGreen = fromhex(0xFFCADABA);
        /// <summary>
        /// Gives (0, 255, 0), not the (0, 128, 0) of Color.Green.
        /// </summary>
        public static Color Green = fromhex(0xFF00FF00);
        public static Color GreenYellow = fromhex(0xFFADFF2F);
        /// <summary>
        /// 0x80 is 128 in each channel. A mid-grey input such as (130, 128, 126) lies sqrt(4+0+4) ≈
        /// 2.83 from it.
        /// </summary>
        public static Color Grey = fromhex(0xFF808080);
        public static Color GreyAsparagus = fromhex(0xFF465945);
        public static Color Harlequin = fromhex(0xFF3FFF00);
        public static Color Heliotrope = fromhex(0xFFDF73FF);
        public static Color HollywoodCerise = fromhex(0xFFF400A1);
        public static Color HotMagenta = fromhex(0xFFFF00CC);
        public static Color HotPink = fromhex(0xFFFF69B4);
        public static Color Indigo = fromhex(0xFF4B0082);
        public static Color InternationalKleinBlue = fromhex(0xFF002FA7);
        public static Color InternationalOrange = fromhex(0xFFFF4F00);
        public static Color Ivory = fromhex(0xFFFFFFF0);
        public static Color Jade = fromhex(0xFF00A86B);
        public static Color Khaki = fromhex(0xFFC3B091);
        public static Color KhakiX11 = fromhex(0xFFF0E68C);
        public static Color Lavender = fromhex(0xFFB57EDC);
        public static Color LavenderBlue = fromhex(0xFFCCCCFF);
        public static Color LavenderBlush = fromhex(0xFFFFF0F5);
        public static Color LavenderGrey = fromhex(0xFFBDBBD7);
        public static Color LavenderMagenta = fromhex(0xFFEE82EE);
        public static Color LavenderPink = fromhex(0xFFFBAED2);
        public static Color LavenderPurple = fromhex(0xFF967BB6);
        public static Color LavenderRose = fromhex(0xFFFBA0E3);
        public static Color Lemon = fromhex(0xFFFDE910);
        public static Color LemonChiffon = fromhex(0xFFFFFACD);
        public static Color Lilac = fromhex(0xFFC8A2C8);
        /// <summary>
        /// 0xBF is 191, giving (191, 255, 0), unlike Color.Lime (0, 255, 0).
        /// </summary>
        public static Color Lime = fromhex(0xFFBFFF00);
        public static Color Linen = fromhex(0xFFFAF0E6);
        public static Color Magenta = fromhex(0xFFFF00FF);
        public static Color Malachite = fromhex(0xFF0BDA51);
        public static Color Maroon = fromhex(0xFF800000);
        public static Color Mauve = fromhex(0xFFE0B0FF);
        public static Color MediumCarmine = fromhex(0xFFAF4035);
        public static Color MediumPurple = fromhex(0xFF9370DB);
        public static Color MidnightBlue = fromhex(0xFF003366);
        public static Color MintGreen = fromhex(0xFF98FF98);
        public static Color MossGreen = fromhex(0xFFADDFAD);
        public static Color MountbattenPink = fromhex(0xFF997A8D);
        public static Color Mustard = fromhex(0xFFFFDB58);
        public static Color NavajoWhite = fromhex(0xFFFFDEAD);
        public static Color NavyBlue = fromhex(0xFF000080);
        public static Color Ochre = fromhex(0xFFCC7722);
        public static Color OldGold = fromhex(0xFFCFB53B);
        public static Color OldLace = fromhex(0xFFFDF5E6);
        public static Color OldLavender = fromhex(0xFF796878);
        public static Color OldRose = fromhex(0xFFC08081);
        public static Color Olive = fromhex(0xFF808000);
        public static Color OliveDrab = fromhex(0xFF6B8E23);
        public static Color Olivine = fromhex(0xFF9AB973);
        /// <summary>
        /// Gives (255, 127, 0). OrangeWeb below holds (255, 165, 0), the value of Color.Orange.
        /// </summary>
        public static Color Orange = fromhex(0xFFFF7F00);
        public static Color OrangePeel = fromhex(0xFFFFA000);
        public static Color OrangeWeb = fromhex(0xFFFFA500);
        public static Color Orchid = fromhex(0xFFDA70D6);
        public static Color PaleBlue = fromhex(0xFFAFEEEE);
        public static Color PaleBrown = fromhex(0xFF987654);
        public static Color PaleChestnut = fromhex(0xFFDDADAF);
        public static Color PaleCornflowerBlue = fromhex(0xFFABCDEF);
        public static Color PaleMagenta = fromhex(0xFFF984E5);
        public static Color PaleMauve = fromhex(0xFF996666);
        public static Color PalePink = fromhex(0xFFFADADD);
        public static Color PaleRedViolet = fromhex(0xFFDB7093);
        public static Color PaleSandyBrown = fromhex(0xFFDABDAB);
        public static Color PapayaWhip = fromhex(0xFFFFEFD5);
        public static Color PastelGreen = fromhex(0xFF77DD77);
        public static Color PastelPink = fromhex(0xFFFFD1DC);
        public static Color Peach = fromhex(0xFFFFE5B4);
        public static Color PeachOrange = fromhex(0xFFFFCC99);
        public static Color PeachYellow = fromhex(0xFFFADFAD);
        public static Color Pear = fromhex(0xFFD1E231);
        public static Color PersianBlue = fromhex(0xFF1C39BB);
        public static Color PersianGreen = fromhex(0xFF00A693);
        public static Color PersianIndigo = fromhex(0xFF32127A);
        public static Color PersianPink = fromhex(0xFFF77FBE);
        public static Color PersianRed = fromhex(0xFFCC3333);
        /// <summary>
        /// Hex digits ignore letter case, so the lower-case f reads as part of 0xFE and R is 254.
        /// </summary>
        public static Color PersianRose = fromhex(0xFFfE28A2);
        public static Color Persimmon = fromhex(0xFFEC5800);
        public static Color PineGreen = fromhex(0xFF01796F);
        public static Color Pink = fromhex(0xFFFFC0CB);
        public static Color PinkOrange = fromhex(0xFFFF9966);
        public static Color PowderBlue = fromhex(0xFFB0E0E6);
        public static Color PrussianBlue = fromhex(0xFF003153);
        public static Color Puce = fromhex(0xFFCC8899);
        public static Color Pumpkin = fromhex(0xFFFF7518);
        public static Color Purple = fromhex(0xFF660099);
        public static Color RawUmber = fromhex(0xFF734A12);
        public static Color Red = fromhex(0xFFFF0000);
        public static Color RedViolet = fromhex(0xFFC71585);
        public static Color RobinEggBlue = fromhex(0xFF00CCCC);
        public static Color Rose = fromhex(0xFFFF007F);
        public static Color RoyalBlue = fromhex(0xFF4169E1);
        public static Color Russet = fromhex(0xFF80461B);
        public static Color Rust = fromhex(0xFFB7410E);
        public static Color SafetyOrange = fromhex(0xFFFF6600);
        public static Color Saffron = fromhex(0xFFF4C430);
        public static Color Salmon = fromhex(0xFFFF8C69);
        public static Color SandyBrown = fromhex(0xFFF4A460);
        public static Color Sangria = fromhex(0xFF92000A);
        public static Color Sapphire = fromhex(0xFF082567);
        public static Color Scarlet = fromhex(0xFFFF2400);
        public static Color SchoolBusYellow = fromhex(0xFFFFD800);
        public static Color SeaGreen = fromhex(0xFF2E8B57);
        public static Color Seashell = fromhex(0xFFFFF5EE);
        public static Color SelectiveYellow = fromhex(0xFFFFBA00);
        public static Color Sepia = fromhex(0xFF704214);
        public static Color ShockingPink = fromhex(0xFFFC0FC0);
        public static Color Silver = fromhex(0xFFC0C0C0);
        public static Color SlateGrey = fromhex(0xFF708090);
        public static Color Smalt = fromhex(0xFF003399);
        public static Color SpringGreen = fromhex(0xFF00FF7F);
        public static Color SteelBlue = fromhex(0xFF4682B4);
        public static Color SwampGreen = fromhex(0xFFACB78E);
        public static Color Tan = fromhex(0xFFD2B48C);
        public static Color Tangerine = fromhex(0xFFF28500);
        public static Color TangerineYellow = fromhex(0xFFFFCC00);
        public static Color Taupe = fromhex(0xFF483C32);
        public static Color Tawny = fromhex(0xFFCD5700);
        public static Color TeaGreen = fromhex(0xFFD0F0C0);
        public static Color Teal = fromhex(0xFF008080);
        public static Color Terracotta = fromhex(0xFFE2725B);
        public static Color Thistle = fromhex(0xFFD8BFD8);
        public static Color Turquoise = fromhex(0xFF30D5C8);
        public static Color TyrianPurple = fromhex(0xFF66023C);
        public static Color Ultramarine = fromhex(0xFF120A8F);
        public static Color Vermilion = fromhex(0xFFFF4D00);
        public static Color Violet = fromhex(0xFF8B00FF);
        public static Color VioletEggplant = fromhex(0xFF991199);
        public static Color Viridian = fromhex(0xFF40826D);
        public static Color Wheat = fromhex(0xFFF5DEB3);
        /// <summary>
        /// Gives (255, 255, 255), the opposite corner from Black. The two are sqrt(3 × 255²) ≈
        /// 441.67 apart, the largest distance two RGB colours can have, so every distance computed
        /// in GetClosestNamedColour lies between 0 and 441.67.
        /// </summary>
        public static Color White = fromhex(0xFFFFFFFF);
        public static Color Wisteria = fromhex(0xFFC9A0DC);
        public static Color Yellow = fromhex(0xFFFFFF00);
        /// <summary>
        /// As the last entry, this colour is returned only when it is strictly nearer than every
        /// earlier one, because the search keeps the first minimum.
        /// </summary>
        public static Color Zinnwaldite = fromhex(0xFFEBC2AF);

        /// <summary>
        /// This array must stay below every field it lists; placed above them, it would copy
        /// default, empty Color values. Color is a struct, so each slot holds a copy: assigning a
        /// new value to a field later leaves the array unchanged. The array is public and writable,
        /// and writing a slot changes what GetClosestNamedColour can return.
        /// </summary>
        public static Color[] ColourList = 
            { AliceBlue, AlizarinCrimson, Amaranth, Amber, Amethyst, Apricot, Aquamarine, Asparagus, Azure, 
            BabyBlue, Beige, Bistre, Black, Blue, BondiBlue, Brass, BrightGreen, BrightTurquoise, BrightViolet, 
            Bronze, Brown, Buff, Burgundy, BurntOrange, BurntSienna, BurntUmber, CamouflageGreen, CaputMortuum, Cardinal, 
            Carmine, Carnation, CarrotOrange, Celadon, Cerise, Cerulean, CeruleanBlue, Chartreuse, ChartreuseYellow, 
            Chestnut, Chocolate, Cinnabar, Cinnamon, Cobalt, Copper, Coral, CoralRed, Corn, 
            CornflowerBlue, Cream, Crimson, Cyan, DarkBlue, DarkBrown, DarkCerulean, DarkChestnut, DarkCoral, 
            DarkGoldenrod, DarkGreen, DarkIndigo, DarkKhaki, DarkOlive, DarkPastelGreen, DarkPeach, DarkPink, DarkSalmon, 
            DarkScarlet, DarkSlateGray, DarkSpringGreen, DarkTan, DarkTangerine, DarkTeaGreen, DarkTerracotta, DarkTurquoise, DarkViolet, 
            Denim, DodgerBlue, Ecru, Eggplant, Emerald, FaluRed, FernGreen, Flax, ForestGreen, 
            FrenchRose, Gamboge, Gold, Goldenrod, GrayTeaGreen, Green, GreenYellow, Grey, GreyAsparagus, 
            Harlequin, Heliotrope, HollywoodCerise, HotMagenta, HotPink, Indigo, InternationalKleinBlue, InternationalOrange, Ivory, 
            Jade, Khaki, KhakiX11, Lavender, LavenderBlue, LavenderBlush, LavenderGrey, LavenderMagenta, LavenderPink, 
            LavenderPurple, LavenderRose, Lemon, LemonChiffon, Lilac, Lime, Linen, Magenta, Malachite, 
            Maroon, Mauve, MediumCarmine, MediumPurple, MidnightBlue, MintGreen, MossGreen, MountbattenPink, Mustard, 
            NavajoWhite, NavyBlue, Ochre, OldGold, OldLace, OldLavender, OldRose, Olive, OliveDrab, 
            Olivine, Orange, OrangePeel, OrangeWeb, Orchid, PaleBlue, PaleBrown, PaleChestnut, PaleCornflowerBlue, 
            PaleMagenta, PaleMauve, PalePink, PaleRedViolet, PaleSandyBrown, PapayaWhip, PastelGreen, PastelPink, Peach, 
            PeachOrange, PeachYellow, Pear, PersianBlue, PersianGreen, PersianIndigo, PersianPink, PersianRed, PersianRose, 
            Persimmon, PineGreen, Pink, PinkOrange, PowderBlue, PrussianBlue, Puce, Pumpkin, Purple, 
            RawUmber, Red, RedViolet, RobinEggBlue, Rose, RoyalBlue, Russet, Rust, SafetyOrange, 
            Saffron, Salmon, SandyBrown, Sangria, Sapphire, Scarlet, SchoolBusYellow, SeaGreen, Seashell, 
            SelectiveYellow, Sepia, ShockingPink, Silver, SlateGrey, Smalt, SpringGreen, SteelBlue, SwampGreen, 
            Tan, Tangerine, TangerineYellow, Taupe, Tawny, TeaGreen, Teal, Terracotta, Thistle, 
            Turquoise, TyrianPurple, Ultramarine, Vermilion, Violet, VioletEggplant, Viridian, Wheat, White, 
            Wisteria, Yellow, Zinnwaldite}; 


        /// <summary>
        /// Splits the packed value by shifting and masking. For 0xFF6495ED, (hex &gt;&gt; 16) &amp;
        /// 0xff is 0x64 (100), (hex &gt;&gt; 8) &amp; 0xff is 0x95 (149), and hex &amp; 0xff is
        /// 0xED (237). Each part is in 0–255, so the int casts cannot overflow and FromArgb accepts
        /// them. That three-argument overload sets alpha to 255, so the top byte of hex has no
        /// effect. It is static so the field initialisers can call it.
        /// </summary>
        static Color fromhex(uint hex)
        {
            return Color.FromArgb((int)((hex>>16) & 0xff), (int)((hex >> 8) & 0xff), (int)(hex & 0xff));
        }

        /// <summary>
        /// Measures the Euclidean RGB distance to each entry of ColourList. Input alpha is never
        /// read, so a half-transparent colour matches the same entry as its opaque version. The
        /// result is the array element built by FromArgb, so it does not carry the field's name;
        /// compare R, G and B rather than Name.
        /// </summary>
        public static Color GetClosestNamedColour(Color input)
        {
            // j holds the index of the best match so far.
            int i;
            int j = 0;
            // d, de and b end up as the squared red, green and blue differences, and r as the
            // distance.
            double d, de, b, r;
            // Any real distance is below Double.MaxValue, so the first entry always replaces this
            // starting value and sets j.
            double mindiff = Double.MaxValue;

            // Every entry is visited with no early exit. An exact match at distance 0 still cannot
            // be displaced, because no later distance is smaller than 0.
            for (i = 0; i < ColourList.Length; i++)
            {
                // Compute the difference in each channel.

                d = ColourList[i].R - input.R;
                // Squaring removes the sign, so a channel 10 above or 10 below the input both add
                // 100. The largest term is 255² = 65025.
                d *= d;
                de = ColourList[i].G - input.G;
                de *= de;
                b = ColourList[i].B - input.B;
                b *= b;

                // Example: input (250, 0, 0) against Red (255, 0, 0) gives sqrt(25+0+0) = 5, and
                // against Scarlet (255, 36, 0) it gives sqrt(25+1296) ≈ 36.35, so Red stays ahead.
                r = Math.Sqrt(d+de+b);

                // Strict less-than keeps the earlier entry on a tie, so of two equally near
                // colours the one first in alphabetical order wins; with <=, the later one would
                // win instead.
                if (r < mindiff)
                {
                    mindiff = r;
                    // Only the index is kept, and the return reads the array slot at that index.
                    j = i;
                }
            }

            return ColourList[j];

        }

    }
}
