using System;
using System.Reflection;

namespace Connectivity.Library.Conversions
{
    class TranslatorsInvoker
    {
        public static string TranslateFamilyXML(string xmlSTR,bool bIsNew,string defaultLang)
        {
            try{
                Type translatorType = Assembly.Load("CCCBL").GetType("Translators.FromOldToNew");
                Type[] type = new Type[3];
                type[0] = System.Type.GetType("System.String");
                type[1] = System.Type.GetType("System.Boolean");
                type[2] = System.Type.GetType("System.String");

                object[] oArg= new object[3];
                oArg[0] = xmlSTR;
                oArg[1] = bIsNew;
                oArg[2] = defaultLang;
                return (string)translatorType.GetMethod("TranslateFullXML", type).Invoke(null, oArg);
            }
            catch (Exception )
            {
                throw;
            }
        }


        public static string TranslateToOldFamilyXML(string newFamilyXml)
        {
            try {
                Type translatorType = Assembly.Load("CCCBL").GetType("Translators.FromNewToOld");
                Type[] type = new Type[1];
                type[0] = System.Type.GetType("System.String");

                object[] oArg = new object[1];
                oArg[0] = newFamilyXml;
                return (string)translatorType.GetMethod("TranslateToOldFamilyXML", type).Invoke(null, oArg);
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}
