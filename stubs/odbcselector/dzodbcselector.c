/*
 * Stand-in for the native Dz.ODBCSelector.dll, which can't be had. Built by LMS.csproj with gcc
 * against unixODBC into libDz.ODBCSelector.so next to LMS.exe, where Mono finds it under the
 * DllImport name. DZODBCSelector asks the driver manager to prompt for a data source and writes
 * the completed connection string into the caller's buffer (4096 characters); it returns non-zero
 * when a source was chosen. DZSpyCenterToActive does nothing here.
 */
#ifdef _WIN32
#include <windows.h>
#define DZ_EXPORT __declspec(dllexport)
#define DZ_CALL __stdcall
#else
#define DZ_EXPORT __attribute__((visibility("default")))
#define DZ_CALL
#endif
#include <stddef.h>
#include <sql.h>
#include <sqlext.h>

#define CONN_CAP 4096

DZ_EXPORT int DZ_CALL DZODBCSelector(char *connectionString)
{
    SQLHENV env = SQL_NULL_HENV;
    SQLHDBC dbc = SQL_NULL_HDBC;
    SQLSMALLINT len = 0;
    SQLRETURN ret = SQL_ERROR;
    SQLHWND hwnd = NULL;
#ifdef _WIN32
    hwnd = GetActiveWindow();
#endif
    if (!connectionString)
        return 0;
    connectionString[0] = '\0';
    if (!SQL_SUCCEEDED(SQLAllocHandle(SQL_HANDLE_ENV, SQL_NULL_HANDLE, &env)))
        return 0;
    SQLSetEnvAttr(env, SQL_ATTR_ODBC_VERSION, (SQLPOINTER)SQL_OV_ODBC3, 0);
    if (SQL_SUCCEEDED(SQLAllocHandle(SQL_HANDLE_DBC, env, &dbc))) {
        ret = SQLDriverConnect(dbc, hwnd, (SQLCHAR *)"", SQL_NTS, (SQLCHAR *)connectionString,
                               CONN_CAP, &len, SQL_DRIVER_PROMPT);
        if (SQL_SUCCEEDED(ret))
            SQLDisconnect(dbc);
        SQLFreeHandle(SQL_HANDLE_DBC, dbc);
    }
    SQLFreeHandle(SQL_HANDLE_ENV, env);
    if (!SQL_SUCCEEDED(ret)) {
        connectionString[0] = '\0';
        return 0;
    }
    return 1;
}

DZ_EXPORT void DZ_CALL DZSpyCenterToActive(int start)
{
    (void)start;
}
