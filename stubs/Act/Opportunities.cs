// A stand-in for the Act! SDK, written for this project from src's calls: opportunities, their
// products, sales processes and notes. Plain and in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Shared.Collections;

namespace Act.Framework.Opportunities
{
    public enum OpportunityStatus { Open, ClosedAndWon, ClosedAndLost, Inactive }

    public class Opportunity : MutableEntity
    {
        internal Opportunity(Store store) : base(store, RecordType.Opportunity) { Status = OpportunityStatus.Open; }

        List<Contact> contacts = new List<Contact>();
        List<Company> companies = new List<Company>();
        Stage stage;
        OpportunityStatus status;

        public string Name { get { return (string)Get("Opportunity Name"); } set { Set("Opportunity Name", value); } }
        public Stage Stage { get { return stage; } set { stage = value; Set("Stage", value?.Name); } }
        public OpportunityStatus Status { get { return status; } set { status = value; Set("Status", value.ToString()); } }

        public object User1 { get { return Get("User 1"); } set { Set("User 1", value); } }
        public object User2 { get { return Get("User 2"); } set { Set("User 2", value); } }
        public object User3 { get { return Get("User 3"); } set { Set("User 3", value); } }
        public object User4 { get { return Get("User 4"); } set { Set("User 4", value); } }
        public object User5 { get { return Get("User 5"); } set { Set("User 5", value); } }
        public object User6 { get { return Get("User 6"); } set { Set("User 6", value); } }
        public object User7 { get { return Get("User 7"); } set { Set("User 7", value); } }
        public object User8 { get { return Get("User 8"); } set { Set("User 8", value); } }

        public void SetContacts(ContactList list) => contacts = list.ToList();
        public void SetCompanies(CompanyList list) => companies = list.ToList();
        public ContactList GetContacts(SortCriteria[] sort = null) => new ContactList(Sorter.Sort(contacts, sort));
        public CompanyList GetCompanies(SortCriteria[] sort) => new CompanyList(Sorter.Sort(companies, sort));

        /// <summary>The saved products of this opportunity.</summary>
        public CustomEntityList<OpportunityProduct> GetProducts(object filter) =>
            new CustomEntityList<OpportunityProduct>(Store.All<OpportunityProduct>(RecordType.OpportunityProduct).Where(p => p.Opportunities.Contains(this)));
    }

    public class OpportunityFieldDescriptor : MutableEntityFieldDescriptor { internal OpportunityFieldDescriptor() { } }

    public class OpportunityList : MutableEntityList<Opportunity> { internal OpportunityList(IEnumerable<Opportunity> items) : base(items) { } }

    public class OpportunityView
    {
        readonly List<Opportunity> found;
        internal OpportunityView(List<Opportunity> found) { this.found = found; }
        public OpportunityList GetOpportunities(SortCriteria[] sort) => new OpportunityList(Sorter.Sort(found, sort));
    }

    /// <summary>
    /// A product line of an opportunity. Discount is a percentage of the price; Update works out
    /// the discounted price and the line total.
    /// </summary>
    public class OpportunityProduct : MutableEntity
    {
        internal OpportunityProduct(Store store) : base(store, RecordType.OpportunityProduct) { }

        internal List<Opportunity> Opportunities = new List<Opportunity>();

        public string Name { get { return (string)Get("Name"); } set { Set("Name", value); } }
        public string ItemNumber { get { return (string)Get("Item Number"); } set { Set("Item Number", value); } }
        public decimal Cost { get { return Number("Cost"); } set { Set("Cost", value); } }
        public decimal Price { get { return Number("Price"); } set { Set("Price", value); } }
        public decimal Quantity { get { return Number("Quantity"); } set { Set("Quantity", value); } }
        public decimal Discount { get { return Number("Discount"); } set { Set("Discount", value); } }
        public decimal DiscountPrice => Price - Price * Discount / 100m;

        decimal Number(string field) => (decimal?)Get(field) ?? 0m;

        public void SetOpportunities(OpportunityList list) => Opportunities = list.ToList();

        public override void Update()
        {
            Set("Discount Price", DiscountPrice);
            Set("Total", DiscountPrice * Quantity);
            base.Update();
        }
    }

    /// <summary>An item of the product catalogue.</summary>
    public class Product
    {
        internal Product(string name, string itemNumber, decimal cost, decimal price) { Name = name; ItemNumber = itemNumber; Cost = cost; Price = price; }
        public string Name { get; }
        public string ItemNumber { get; }
        public decimal Cost { get; }
        public decimal Price { get; }
    }

    public class Stage
    {
        internal Stage(string name, int number) { Name = name; Number = number; }
        public string Name { get; }
        public int Number { get; }
        public override string ToString() => Name;
    }

    public class Process
    {
        internal Process(string name, bool isActive, IEnumerable<Stage> stages) { Name = name; IsActive = isActive; Stages = stages.ToList(); }
        public string Name { get; }
        public bool IsActive { get; }
        public IEnumerable<Stage> Stages { get; }
        public override string ToString() => Name;
    }

    public class StageManager
    {
        readonly List<Process> processes = new List<Process>();

        internal StageManager()
        {
            AddProcess("Sales Process", true, "Initial Contact", "Needs Analysis", "Proposal", "Negotiation", "Closed");
        }

        public IEnumerable<Process> Processes => processes;
        public IEnumerable<Process> ActiveProcesses => processes.Where(p => p.IsActive);

        /// <summary>Adds a sales process whose stages are numbered from 1 in the order given.</summary>
        public Process AddProcess(string name, bool isActive, params string[] stages)
        {
            var process = new Process(name, isActive, stages.Select((s, i) => new Stage(s, i + 1)));
            processes.Add(process);
            return process;
        }
    }

    public class OpportunityManager
    {
        readonly Store store;
        internal OpportunityManager(Store store) { this.store = store; }

        public Opportunity CreateOpportunity() => new Opportunity(store);
        public OpportunityList GetOpportunitiesByID(SortCriteria[] sort, Guid[] ids) => new OpportunityList(Sorter.Sort(store.ByID<Opportunity>(RecordType.Opportunity, ids), sort));
        public OpportunityList GetOpportunityAsOpportunityList(Opportunity opportunity) => new OpportunityList(opportunity == null ? new Opportunity[0] : new[] { opportunity });

        public OpportunityFieldDescriptor GetOpportunityFieldDescriptor(string name, FieldNameType nameType) => store.Schema.Lookup<OpportunityFieldDescriptor>(RecordType.Opportunity, name, nameType);
        public MutableEntityFieldDescriptor[] GetMutableEntityFieldDescriptors() => store.Schema.Fields<MutableEntityFieldDescriptor>(RecordType.Opportunity);
        public OpportunityFieldDescriptor[] GetOpportunityFieldDescriptors(FieldDataType[] types) => store.Schema.Fields<OpportunityFieldDescriptor>(RecordType.Opportunity, types);
        public OpportunityFieldDescriptor[] GetPrimaryFieldDescriptors() => store.Schema.Primary<OpportunityFieldDescriptor>(RecordType.Opportunity);
    }

    public class OpportunityProductManager
    {
        readonly Store store;
        internal OpportunityProductManager(Store store) { this.store = store; }

        public OpportunityProduct CreateCustomEntity() => new OpportunityProduct(store);
        public CustomEntityFieldDescriptor GetCustomEntityFieldDescriptor(string name, FieldNameType nameType) => store.Schema.Lookup<CustomEntityFieldDescriptor>(RecordType.OpportunityProduct, name, nameType);
        public CustomEntityFieldDescriptor[] GetCustomEntityFieldDescriptors() => store.Schema.Fields<CustomEntityFieldDescriptor>(RecordType.OpportunityProduct);
        public CustomEntityFieldDescriptor[] GetCustomEntityFieldDescriptors(FieldDataType[] types) => store.Schema.Fields<CustomEntityFieldDescriptor>(RecordType.OpportunityProduct, types);
        public CustomEntityFieldDescriptor[] GetPrimaryFieldDescriptors() => store.Schema.Primary<CustomEntityFieldDescriptor>(RecordType.OpportunityProduct);
        public DBFieldDescriptor[] GetFieldDescriptors() => GetCustomEntityFieldDescriptors();
    }

    public class ProductManager
    {
        readonly Store store;
        readonly List<Product> catalogue = new List<Product>();
        internal ProductManager(Store store) { this.store = store; OpportunityProductManager = new OpportunityProductManager(store); }

        public OpportunityProductManager OpportunityProductManager { get; }
        public DBFieldDescriptor[] GetFieldDescriptors() => OpportunityProductManager.GetFieldDescriptors();
        public Product GetProductByName(string name) => catalogue.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        public Product GetProductByItemNumber(string itemNumber) => catalogue.FirstOrDefault(p => itemNumber.Equals(p.ItemNumber, StringComparison.OrdinalIgnoreCase));

        public Product CreateProduct(string name, string itemNumber, decimal cost, decimal price)
        {
            var product = new Product(name, itemNumber, cost, price);
            catalogue.Add(product);
            return product;
        }
    }
}

namespace Act.Framework.CustomEntities
{
    public class CustomEntityFieldDescriptor : MutableEntityFieldDescriptor { internal CustomEntityFieldDescriptor() { } }

    public class CustomEntityList<T> : ItemList<T> { internal CustomEntityList(IEnumerable<T> items) : base(items) { } }
}

namespace Act.Framework.Notes
{
    public enum NoteField { CreateDateTime }
    public enum SystemNoteType { Opportunity_Other }

    public class NoteType
    {
        public NoteType(SystemNoteType type) { Type = type; }
        public SystemNoteType Type { get; }
    }

    public class NoteFieldDescriptor
    {
        public NoteFieldDescriptor(NoteField field) { Field = field; }
        public NoteField Field { get; }
    }

    public class NoteSortCriteria
    {
        public NoteSortCriteria(NoteFieldDescriptor field, ListSortDirection direction) { Field = field; Direction = direction; }
        public NoteFieldDescriptor Field { get; }
        public ListSortDirection Direction { get; }
    }

    public class Note
    {
        readonly NoteManager manager;
        internal Note(NoteManager manager, NoteType type, string text, DateTime created, bool isPrivate, OpportunityList opportunities, Guid createUserId, Guid manageUserId)
        {
            this.manager = manager;
            NoteType = type;
            NoteText = text;
            CreateDateTime = created;
            IsPrivate = isPrivate;
            Opportunities = opportunities == null ? new List<Opportunity>() : opportunities.ToList();
            CreateUserID = createUserId;
            ManageUserID = manageUserId;
        }
        public NoteType NoteType { get; }
        public string NoteText { get; set; }
        public DateTime CreateDateTime { get; }
        public bool IsPrivate { get; }
        public Guid CreateUserID { get; }
        public Guid ManageUserID { get; }
        internal List<Opportunity> Opportunities;
        public void Update() => manager.Save(this);
    }

    public class NoteList : ItemList<Note> { internal NoteList(IEnumerable<Note> items) : base(items) { } }

    public class NoteManager
    {
        readonly List<Note> notes = new List<Note>();
        internal NoteManager(Store store) { }

        internal void Save(Note note) { if (!notes.Contains(note)) notes.Add(note); }

        public Note CreateNote(NoteType type, string text, DateTime created, bool isPrivate, object contacts, object groups, object companies,
                               OpportunityList opportunities, object attachment, Guid createUserId, Guid manageUserId) =>
            new Note(this, type, text, created, isPrivate, opportunities, createUserId, manageUserId);

        /// <summary>The saved notes of an opportunity, by creation time.</summary>
        public NoteList GetNotes(NoteSortCriteria[] sort, Opportunity opportunity, object filter, bool includePrivate)
        {
            var found = notes.Where(n => n.Opportunities.Contains(opportunity));
            bool descending = sort != null && sort.Length > 0 && sort[0].Direction == ListSortDirection.Descending;
            return new NoteList(descending ? found.OrderByDescending(n => n.CreateDateTime) : found.OrderBy(n => n.CreateDateTime));
        }
    }
}
