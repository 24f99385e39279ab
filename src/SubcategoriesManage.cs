using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.IO; // Necesario para escribir en un archivo de texto

namespace ALBETRA
{
    /// <summary>
    /// Manual mode lets the command open its own transaction for the deletions; family documents
    /// are only read and then closed without saving.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class SubcategoriesManage : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            int userCategoryCount = 0;
            int userSubcategoryCount = 0;

            // Diccionario para guardar categorías y sus subcategorías de usuario
            Dictionary<Category, List<Category>> userCategoriesDict = new Dictionary<Category, List<Category>>();

            // Only built-in categories are scanned; a user subcategory is any child whose id is
            // not a BuiltInCategory value.
            foreach (Category category in doc.Settings.Categories)
            {
                // Ignorar la categoría excluida
                if (category.Id.IntegerValue == (int)BuiltInCategory.OST_Lines)
                {
                    continue;
                }

                // Verificar si la categoría es integrada
                if (Enum.IsDefined(typeof(BuiltInCategory), category.Id.IntegerValue))
                {
                    List<Category> userSubCategories = new List<Category>();
                    userCategoryCount++;

                    // Verificar las subcategorías
                    foreach (Category subCat in category.SubCategories)
                    {
                        if (!Enum.IsDefined(typeof(BuiltInCategory), subCat.Id.IntegerValue))
                        {
                            userSubcategoryCount++;
                            userSubCategories.Add(subCat);
                        }
                    }

                    if (userSubCategories.Count > 0)
                    {
                        // A category enters the map only when it has at least one user
                        // subcategory, so every later pass sees non-empty lists.
                        userCategoriesDict.Add(category, userSubCategories);
                    }
                }
            }

            // Construir un mensaje con el resultado final
            string userCategoriesMessage = "";
            string userCategoriesHeader = "Subcategorias de usuario:\n";

            foreach (var entry in userCategoriesDict)
            {
                userCategoriesMessage += "Subcategoria: " + entry.Key.Name + "\n" + "Subcategorias:\n";
                foreach (Category subCat in entry.Value)
                {
                    userCategoriesMessage += subCat.Name + "\n";
                }
                userCategoriesMessage += "\n";
            }

            // Shows the found subcategories grouped by parent category before any family is opened
            // or anything is deleted.
            TaskDialog.Show("Success", "Fi " + userCategoriesHeader + "\n" + userCategoriesMessage);

            // Crear un nuevo diccionario con los nombres de las subcategorías
            Dictionary<Category, List<string>> userSubCategoryNamesDict = new Dictionary<Category, List<string>>();

            // Poblar el nuevo diccionario con las subcategorías
            foreach (var entry in userCategoriesDict)
            {
                Category userCategory = entry.Key;
                List<Category> subCats = entry.Value;

                // Inicializar la lista en el nuevo diccionario
                List<string> subCatNames = new List<string>();

                // Agregar cada nombre de subcategoría a la lista
                foreach (Category subCat in subCats)
                {
                    subCatNames.Add(subCat.Name);
                }

                // Agregar la categoría y sus subcategorías al nuevo diccionario
                userSubCategoryNamesDict.Add(userCategory, subCatNames);
            }

            // Ordenar las listas de subcategorías en el nuevo diccionario
            foreach (var subCatNames in userSubCategoryNamesDict.Values)
            {
                // Sorting only affects the order of names in the lists; removal below matches by
                // name, not by position.
                subCatNames.Sort();
            }


            // Parte del código donde se buscan familias
            Dictionary<Category, List<string>> usedSubCategoriesDict = new Dictionary<Category, List<string>>(); // Diccionario para guardar las subcategorías por categoría de usuario

             // Crear una lista para almacenar líneas de texto
            List<string> linesFamilies = new List<string>();


            // Ruta completa del archivo
            string filePath1 = @"F:\families1.txt";



            // Buscar familias por categoría
            foreach (var entry in userCategoriesDict)
            {
                Category userCategory = entry.Key;

                // Ignorar la categoría excluida
                if (userCategory.Id.IntegerValue == (int)BuiltInCategory.OST_Lines)
                {
                    continue;
                }

                linesFamilies.Add("\n\n\n\nCategoria:   \n");
                linesFamilies.Add(userCategory.Name);

                // Consultar todas las familias en el documento
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                // The collector runs once per category, so family lookup cost grows with
                // categories times families.
                ICollection<ElementId> familyIds = collector.OfClass(typeof(Family)).ToElementIds();

                Dictionary<string, List<string>> allfamilies = new Dictionary<string, List<string>>();

                // Filtrar solo las familias que pertenecen a la categoría del usuario
                foreach (ElementId id in familyIds)
                {
                    Family family = doc.GetElement(id) as Family;
                    if (family.FamilyCategory.Id == userCategory.Id)
                    {
                        List<string> familySubCategories = new List<string>();

                        // An in-place or otherwise non-editable family cannot be opened, so every
                        // user subcategory of its category counts as used by it and none is deleted.
                        if (family.IsInPlace || !family.IsEditable)
                        {
                            familySubCategories.AddRange(userSubCategoryNamesDict[userCategory]);
                        }
                        else
                        {
                            // EditFamily opens a separate family document; it is closed without
                            // saving once its subcategory names are read.
                            Document famDoc = doc.EditFamily(family);

                            // Vamos a recorrer las categorías y subcategorías de esa familia
                            foreach (Category category in famDoc.Settings.Categories)
                            {
                                // Recorrer las subcategorías de la categoría
                                foreach (Category subCat in category.SubCategories)
                                {
                                    // Verificar si la subcategoría es de usuario
                                    if (!Enum.IsDefined(typeof(BuiltInCategory), subCat.Id.IntegerValue))
                                    {
                                        // Names are gathered from every category in the family
                                        // document, not only its own category, so a matching name
                                        // from any category marks it as used.
                                        familySubCategories.Add(subCat.Name);
                                    }
                                }
                            }

                            // Cierra el documento de familia
                            famDoc.Close(false);
                        }

                            if (familySubCategories.Count > 0)
                            {
                                // Si la categoría ya existe en el diccionario, añadir las subcategorías
                                if (usedSubCategoriesDict.ContainsKey(userCategory))
                                {
                                    // Names from several families are appended as-is, so the list
                                    // can hold duplicates; that only affects the report, not the
                                    // removal.
                                    usedSubCategoriesDict[userCategory].AddRange(familySubCategories);
                                }
                                else
                                {
                                    // Si no existe, crear una nueva entrada en el diccionario
                                    usedSubCategoriesDict.Add(userCategory, new List<string>(familySubCategories));
                                }

                                // Dictionary.Add throws if two families in one category share a
                                // name.
                                allfamilies.Add(family.Name, familySubCategories);
                            }
                    }
                }


                foreach (KeyValuePair<string, List<string>> familyEntry in allfamilies)
                {

                    linesFamilies.Add("\nfamilia:   ");
                    linesFamilies.Add(familyEntry.Key);

                    linesFamilies.Add("Subcategories:\n");
                    linesFamilies.AddRange(familyEntry.Value);
                }

                // Añadir una nueva línea vacía después de cada categoría
                linesFamilies.Add("");
            }

            // Ordenar las listas de subcategorías
            foreach (List<string> subCategories in usedSubCategoriesDict.Values)
            {
                subCategories.Sort();
            }

            // A report that cannot be written (no F: drive, no write access) is reported and left
            // out; the subcategories are still deleted.
            try
            {
                // Abrir el archivo en modo de escritura (sobreescribir)
                File.WriteAllLines(filePath1, linesFamilies);

                // Mensaje de éxito
                TaskDialog.Show("Success", "File saved to " + filePath1);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                TaskDialog.Show("Error", "File not saved to " + filePath1 + ": " + ex.Message);
            }







            // Ruta completa del archivo
            string filePath2 = @"F:\families2.txt";

            // Configura el writer de texto
            try
            {
                using (StreamWriter writer = new StreamWriter(filePath2))
                {
                    // Only categories with at least one user subcategory found inside a family are
                    // written here.
                    foreach (var entry in usedSubCategoriesDict)
                    {
                        Category category = entry.Key;
                        List<string> subCategories = entry.Value;

                        // Escribir la categoría en el archivo
                        writer.WriteLine("Category: " + category.Name);

                        // Escribir las subcategorías
                        foreach (var subCategory in subCategories)
                        {
                            writer.WriteLine(subCategory);
                        }

                        writer.WriteLine(); // Añadir una nueva línea para separar categorías
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                TaskDialog.Show("Error", "File not saved to " + filePath2 + ": " + ex.Message);
            }





            // Crear un nuevo diccionario a partir de las subcategorías de usuario
            Dictionary<Category, List<string>> unusedSubCategoriesDict = new Dictionary<Category, List<string>>(userSubCategoryNamesDict);

            // Iterar sobre las claves del diccionario
            foreach (var key in unusedSubCategoriesDict.Keys)
            {
                if (usedSubCategoriesDict.ContainsKey(key))
                {
                    // Whatever survives this step is a name no family in the same category uses;
                    // a category with no matching family keeps every name and all get deleted.
                    unusedSubCategoriesDict[key].RemoveAll(item => usedSubCategoriesDict[key].Contains(item));
                }
            }


            // Ruta completa del archivo
            string filePath3 = @"F:\families3.txt";


            // Configura el writer de texto
            try
            {
                using (StreamWriter writer = new StreamWriter(filePath3))
                {
                    foreach (var entry in unusedSubCategoriesDict)
                    {
                        Category category = entry.Key;
                        List<string> subCategories = entry.Value;

                        // Escribir la categoría en el archivo
                        writer.WriteLine("Category: " + category.Name);

                        // Escribir las subcategorías
                        foreach (var subCategory in subCategories)
                        {
                            writer.WriteLine(subCategory);
                        }

                        writer.WriteLine(); // Añadir una nueva línea para separar categorías
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                TaskDialog.Show("Error", "File not saved to " + filePath3 + ": " + ex.Message);
            }




            // Iniciar una transacción para modificar el documento
            using (Transaction trans = new Transaction(doc))
            {
                trans.Start("Remove Subcategories");

                // All deletions share one transaction, so any failing Delete aborts the whole
                // commit.
                foreach (var entry in unusedSubCategoriesDict)
                {
                    Category category = entry.Key;
                    List<string> subCategoryNames = entry.Value;

                    // Obtener las subcategorías actuales de la categoría
                    CategoryNameMap currentSubCategories = category.SubCategories;
                    foreach (string subCategoryName in subCategoryNames)
                    {
                        // CategoryNameMap returns null for a missing name, which the check below
                        // guards against.
                        Category subCategory = currentSubCategories[subCategoryName];
                        if (subCategory != null)
                        {
                            // Deleting a subcategory also removes its graphic settings from the
                            // model; elements drawn with it fall back to the parent category.
                            doc.Delete(subCategory.Id);
                        }
                    }
                }

                trans.Commit();
            }

            return Result.Succeeded;
        }
    }
}
