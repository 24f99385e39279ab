// Stand-in for Revit's API (Autodesk.Revit.DB documents, categories, transactions): Revit is the host and cannot be had here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Revit's own numbers for the built-in categories.
    /// </summary>
    public enum BuiltInCategory
    {
        OST_Walls = -2000011,
        OST_Lines = -2000051,
        OST_GenericModel = -2000151,
        OST_CurtainWallPanels = -2000170,
        OST_HiddenLines = -2000286,
        OST_HiddenWallLines = -2000587,
        OST_ElectricalFixtures = -2001060,
        OST_MechanicalEquipment = -2001140,
        OST_StructuralColumns = -2001330,
        OST_SpecialityEquipment = -2001350,
        OST_SecurityDevices = -2008079,
        OST_FireAlarmDevices = -2008085
    }

    /// <summary>
    /// An in-memory model: its elements in the order they were added, its categories and worksets.
    /// </summary>
    public class Document
    {
        private readonly List<Element> elements = new List<Element>();
        private int nextId = 1;

        public Document()
        {
            Settings = new Settings(this);
            Create = new Creation.Document(this);
            ActiveProjectLocation = new ProjectLocation(Transform.Identity);
        }

        public Settings Settings { get; }
        public Creation.Document Create { get; }
        public ProjectLocation ActiveProjectLocation { get; set; }

        /// <summary>
        /// True while a transaction is open.
        /// </summary>
        public bool IsModifiable { get; internal set; }

        internal List<Element> Elements => elements;
        internal List<Workset> Worksets { get; } = new List<Workset>();

        /// <summary>
        /// The host's way to put an element into the model: it gets the next free id.
        /// </summary>
        public T AddElement<T>(T element) where T : Element
        {
            element.Id = NewId();
            element.Document = this;
            elements.Add(element);
            return element;
        }

        public Element GetElement(ElementId id) => elements.FirstOrDefault(element => element.Id == id);

        /// <summary>
        /// Deletes an element or a user subcategory; a built-in category cannot be deleted.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            CheckModifiable();
            Element element = GetElement(elementId);
            if (element != null)
            {
                elements.Remove(element);
            }
            else if (!Settings.Categories.DeleteSubcategory(elementId))
            {
                throw new ArgumentException("The element " + elementId + " cannot be deleted.");
            }
            return new List<ElementId> { elementId };
        }

        /// <summary>
        /// The family's own document, to read; in-place and non-editable families have none.
        /// </summary>
        public Document EditFamily(Family loadedFamily)
        {
            if (IsModifiable)
            {
                throw new InvalidOperationException("A family cannot be edited while a transaction is open.");
            }
            if (!loadedFamily.IsEditable)
            {
                throw new ArgumentException("The family " + loadedFamily.Name + " is an in-place or non-editable family.");
            }
            return loadedFamily.FamilyDocument;
        }

        public bool Close(bool saveModified)
        {
            if (IsModifiable)
            {
                throw new InvalidOperationException("A document cannot be closed while a transaction is open.");
            }
            return true;
        }

        internal ElementId NewId() => new ElementId(nextId++);

        internal void CheckModifiable()
        {
            if (!IsModifiable)
            {
                throw new InvalidOperationException("The document can be modified only inside an open transaction.");
            }
        }
    }

    public class ProjectLocation
    {
        private readonly Transform totalTransform;

        /// <summary>
        /// The host's way to give a model shared coordinates other than its internal ones.
        /// </summary>
        public ProjectLocation(Transform totalTransform)
        {
            this.totalTransform = totalTransform;
        }

        public Transform GetTotalTransform() => totalTransform;
    }

    public class Settings
    {
        internal Settings(Document document)
        {
            Categories = new Categories(document);
        }

        public Categories Categories { get; }
    }

    /// <summary>
    /// The model's top-level categories: every built-in one, as in a new Revit model, with the
    /// built-in subcategories under their parents.
    /// </summary>
    public class Categories : IEnumerable<Category>
    {
        private static readonly Dictionary<BuiltInCategory, BuiltInCategory> BuiltInParents = new Dictionary<BuiltInCategory, BuiltInCategory>
        {
            [BuiltInCategory.OST_HiddenLines] = BuiltInCategory.OST_Lines,
            [BuiltInCategory.OST_HiddenWallLines] = BuiltInCategory.OST_Walls
        };

        private readonly Document document;
        private readonly List<Category> categories = new List<Category>();

        internal Categories(Document document)
        {
            this.document = document;
            foreach (BuiltInCategory builtIn in Enum.GetValues(typeof(BuiltInCategory)))
            {
                if (!BuiltInParents.ContainsKey(builtIn))
                {
                    categories.Add(BuiltIn(builtIn, null));
                }
            }
            foreach (KeyValuePair<BuiltInCategory, BuiltInCategory> child in BuiltInParents)
            {
                Category parent = Find(new ElementId((int)child.Value));
                parent.SubCategoryList.Add(child.Key.ToString(), BuiltIn(child.Key, parent));
            }
        }

        /// <summary>
        /// A user subcategory; its name must be new in the parent (else ArgumentException).
        /// </summary>
        public Category NewSubcategory(Category parentCategory, string name)
        {
            Category subcategory = new Category(document.NewId(), name, parentCategory);
            parentCategory.SubCategoryList.Add(name, subcategory);
            return subcategory;
        }

        public IEnumerator<Category> GetEnumerator() => categories.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        private static Category BuiltIn(BuiltInCategory builtIn, Category parent) =>
            new Category(new ElementId((int)builtIn), builtIn.ToString(), parent);

        internal Category Find(ElementId id) =>
            categories.Concat(categories.SelectMany(category => category.SubCategories)).FirstOrDefault(category => category.Id == id);

        internal bool DeleteSubcategory(ElementId id)
        {
            Category subcategory = Find(id);
            if (subcategory?.Parent == null || Enum.IsDefined(typeof(BuiltInCategory), id.IntegerValue))
            {
                return false;
            }
            return subcategory.Parent.SubCategoryList.Remove(subcategory.Name);
        }
    }

    public class Category
    {
        internal Category(ElementId id, string name, Category parent)
        {
            Id = id;
            Name = name;
            Parent = parent;
        }

        public ElementId Id { get; }
        public string Name { get; }
        public Category Parent { get; }

        /// <summary>
        /// A copy of the subcategories as they are now, by name.
        /// </summary>
        public CategoryNameMap SubCategories => new CategoryNameMap(SubCategoryList.Values);

        internal SortedDictionary<string, Category> SubCategoryList { get; } = new SortedDictionary<string, Category>(StringComparer.Ordinal);

        public static Category GetCategory(Document document, BuiltInCategory categoryId) =>
            document.Settings.Categories.Find(new ElementId((int)categoryId));
    }

    public class CategoryNameMap : IEnumerable<Category>
    {
        private readonly List<Category> categories;

        internal CategoryNameMap(IEnumerable<Category> categories)
        {
            this.categories = categories.ToList();
        }

        /// <summary>
        /// Null when no subcategory has that name.
        /// </summary>
        public Category this[string name] => categories.FirstOrDefault(category => category.Name == name);

        public IEnumerator<Category> GetEnumerator() => categories.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Opens the document for changes until Commit. There is no undo here: changes made before a
    /// transaction is disposed without Commit stay.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Document document;
        private string name;
        private bool started;

        public Transaction(Document document)
        {
            this.document = document;
        }

        public Transaction(Document document, string name) : this(document)
        {
            this.name = name;
        }

        public void Start()
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new InvalidOperationException("A transaction needs a name to start.");
            }
            if (document.IsModifiable)
            {
                throw new InvalidOperationException("Another transaction is already open.");
            }
            document.IsModifiable = true;
            started = true;
        }

        public void Start(string transactionName)
        {
            name = transactionName;
            Start();
        }

        public void Commit()
        {
            if (!started)
            {
                throw new InvalidOperationException("The transaction " + name + " has not been started.");
            }
            Dispose();
        }

        public void Dispose()
        {
            if (started)
            {
                document.IsModifiable = false;
                started = false;
            }
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;

    public class Document
    {
        private readonly DB.Document document;

        internal Document(DB.Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// Places an instance of the type at the point, with the instance parameters that its type declares.
        /// </summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
        {
            document.CheckModifiable();
            return document.AddElement(new FamilyInstance(symbol, location));
        }
    }
}
