/*
 * Calls two translation methods that live in the CCCBL assembly, finding them by reflection.
 * TranslateFamilyXML sends an XML string, a flag and a default language to
 * Translators.FromOldToNew.TranslateFullXML. TranslateToOldFamilyXML sends one XML string to
 * Translators.FromNewToOld.TranslateToOldFamilyXML. Each call loads the assembly and looks up the
 * type again, calls a static method, casts its result to string and rethrows any exception
 * unchanged.
 */
using System;
using System.Reflection;

namespace Connectivity.Library.Conversions
{
    class TranslatorsInvoker
    {
        public static string TranslateFamilyXML(string xmlSTR,bool bIsNew,string defaultLang)
        {
            try{
                // If the type is not found, GetType returns null and the GetMethod call below then
                // throws a NullReferenceException.
                Type translatorType = Assembly.Load("CCCBL").GetType("Translators.FromOldToNew");
                Type[] paramTypes = new Type[3];
                paramTypes[0] = System.Type.GetType("System.String");
                paramTypes[1] = System.Type.GetType("System.Boolean");
                paramTypes[2] = System.Type.GetType("System.String");

                object[] oArg= new object[3];
                oArg[0] = xmlSTR;
                oArg[1] = bIsNew;
                oArg[2] = defaultLang;
                // The null target makes this a static call, and an exception thrown inside the
                // translator arrives wrapped in a TargetInvocationException.
                return (string)translatorType.GetMethod("TranslateFullXML", paramTypes).Invoke(null, oArg);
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
                Type[] paramTypes = new Type[1];
                paramTypes[0] = System.Type.GetType("System.String");

                object[] oArg = new object[1];
                oArg[0] = newFamilyXml;
                return (string)translatorType.GetMethod("TranslateToOldFamilyXML", paramTypes).Invoke(null, oArg);
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}
