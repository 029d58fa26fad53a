/*
 * Declares select-many, select-one and run-statement operations, each taking SQL text and an
 * optional parameter object.
 */
using System.Collections.Generic;

namespace Solterix.SF.Dal
{
    public interface IDb
    {
        List<T> Select<T>(string selectQuery, dynamic parameters = null) where T : class;
        T SelectOne<T>(string selectQuery, dynamic parameters = null) where T : class;
        void Run(string insertQuery, dynamic parameters = null);
    }
}
