create table bscInitLookup
(
    GUID nvarchar(36) not null primary key,
    sOrgionName nvarchar(100),
    sSQL nvarchar(4000)
);

create table bscInitLookupD
(
    MainGUID nvarchar(36) not null,
    iSerial int,
    sFieldName nvarchar(100),
    sDisplayName nvarchar(100),
    iWidth int,
    iHidden int,
    iEdit int,
    sFieldType nvarchar(20),
    iSearch int,
    sComOprt nvarchar(20),
    sLookUpName nvarchar(100),
    sLookUpFilters nvarchar(4000)
);
