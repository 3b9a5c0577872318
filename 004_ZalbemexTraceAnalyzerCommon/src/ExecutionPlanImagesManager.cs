/*
 * Finds the image for an execution plan operator by normalising its name and matching it against
 * the non-public static properties of ExecutionPlanImages, first exactly and then by substring,
 * with Assert as the fallback.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;

namespace Zalbemex.TraceAnalyzer.Common
{
    public class ExecutionPlanImagesManager
    {

        public static Image GetImageForOperator(string operatorName)
        {
            // Normalisation, e.g. "Index Seek" becomes "indexseek".
            String nameForResource = operatorName.Replace(" ", "");
            nameForResource = nameForResource.Replace("-", "").ToLower();

            // Resource designer properties are internal static, hence NonPublic.
            PropertyInfo[] piList = typeof(ExecutionPlanImages).GetProperties(BindingFlags.NonPublic | BindingFlags.Static);
            for (int i = 0; i < piList.Length; i++)
            {
                if (String.Compare(piList[i].Name, nameForResource, true) == 0)
                {
                    return (Image)piList[i].GetValue(null, null);
                }
            }
            // The first substring match wins, and GetProperties returns properties in no
            // guaranteed order.
            for (int i = 0; i < piList.Length; i++)
            {
                if (piList[i].Name.ToLower().Contains(nameForResource))
                {
                    return (Image)piList[i].GetValue(null, null);
                }
            }

            return ExecutionPlanImages.Assert;
        }

    }
}
