using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DraveRen.Persist
{
    // -------------------------------------------------- INTERFACCIA

    public interface IAdapter
    {
        // Ad Ogni adapter può essere passata una stringa di inizializzazione. Perciò come prima operazione va inizializzato
        // con la stringa corrispondente
        void Init(string initstring);
        
        /// <summary>
        /// Runs a command outside the read, delete and save operations. Its result type depends on
        /// the adapter.
        /// </summary>
        Task<object>
        ExecuteSpecialAsync(string command_string, PersistUnit pu);
        
        // ----------------------------------------------------------
        
        Task<PersistUnit> 
        ReadAsync(PersistUnit pu);
        
        /// <summary>
        /// Reads one unit by its id and name instead of by a template unit.
        /// </summary>
        Task<PersistUnit> 
        ReadAsync(Guid uid, string name);
        
        Task<List<PersistUnit>> 
        ReadListAsync(PersistUnit pu);
        
        // Including where clausole, i.e. SQL Query
        Task<List<PersistUnit>> 
        ReadListAsync(PersistUnit pu, string whereclausole);

        // ----------------------------------------------------------

        Task<string> DeleteAsync(PersistUnit pu);
        
        // Operazione che usa il metodo Read o Update o Insert a seconda dello status
        Task<PersistUnit> SaveAsync(PersistUnit pu);
    }

    /// <summary>
    /// These are opaque kinds of persist unit. Their meaning is set by each adapter.
    /// </summary>
    public enum PersistUnitType
    {
        Type1,
        Type2,
        Type3
    }

    /// <summary>
    /// SaveAsync chooses between insert, update and delete according to this status.
    /// </summary>
    public enum PersistUnitStatus
    {
        Unspecified,
        Unmodified,
        New,
        Updated,
        Deleted
    }
}
