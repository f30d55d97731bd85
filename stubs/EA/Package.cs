// Stands in for Enterprise Architect's automation interface (EA.Package).
namespace EA
{
    public class Package
    {
        private readonly Repository _repository;

        internal Package(Repository repository, int packageId, int parentId)
        {
            _repository = repository;
            PackageID = packageId;
            ParentID = parentId;
        }

        public int PackageID { get; }
        public int ParentID { get; }
        public string Name { get; set; }

        /// <summary>
        /// The package's top-level elements.
        /// </summary>
        public Collection Elements
        {
            get { return _repository.ElementsIn(element => element.PackageID == PackageID && element.ParentID == 0, PackageID, 0); }
        }

        public Collection Packages
        {
            get { return _repository.PackagesIn(PackageID); }
        }

        public Collection Diagrams
        {
            get { return _repository.DiagramsIn(PackageID); }
        }

        /// <summary>
        /// Stores nothing and always gives true; in EA, Update writes the package's changes to the
        /// repository.
        /// </summary>
        public bool Update()
        {
            return true;
        }
    }
}
