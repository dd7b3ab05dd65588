#!/bin/bash
# Builds the page, serves it with tests/data.sql, and checks the script that it writes.
cd "$(dirname "$0")/.."
dotnet build src/Program.csproj || exit 1
bash start.sh tests/data.sql & server=$!
trap 'kill $server' EXIT
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8080/popuppage.aspx && break; sleep 1; done
passed=0
failed=0
ask() { page=$(curl -s "http://127.0.0.1:8080/popuppage.aspx?$1&fields=*&searchFields=*"); }
has() { grep -qF -- "$1" <<< "$page"; }
lacks() { ! has "$1"; }
check()
{
    if "${@:2}"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi
}

ask "lookupName=customer&isMulti=true"
edit=",styler:function(){return 'background-color:#ECFFFF;';}}"
check "multi-select columns" has "<script>isEdit=1;showColumns=[{field:'cc',checkbox:true},\
{field:'sCode',title:'Code',sortable:true,width:120,hidden:false,editor:{type:'text'}$edit,\
{field:'sName',title:'sName',sortable:true,width:80,hidden:false,editor:{type:'numberbox'}$edit,\
{field:'dDate',title:'Date',sortable:true,width:80,hidden:false,editor:{type:'datebox'}$edit,\
{field:'sNote',title:'Note',sortable:true,width:150,hidden:false,editor:{type:'text'}$edit,\
{field:'tTime',title:'Time',sortable:true,width:100,hidden:true,editor:{type:'datetimebox'}$edit];"
options=",editable:true,fields:&quot;*&quot;,searchFields:&quot;*&quot;'}"
check "search columns" has ";searchColumns=[{field:'sCode',title:'Code',comOprt:'like',type:'string'},\
{field:'sName',title:'sName',comOprt:'=',type:'number',lookupOptions:'lookupName:&quot;vendor\u0027s&quot;,fixFilters:&quot;sUser=&apos;&apos;&quot;$options,\
{field:'sNote',title:'Note',comOprt:'\u003c\u003e',type:'string',lookupOptions:'lookupName:&quot;customer&quot;,fixFilters:&quot;1=1&quot;$options]</script>"

ask "lookupName=vendor's&isMulti=false"
check "single-select lookup named with an apostrophe" has "<script>isEdit=0;showColumns=[\
{field:'sCode',title:'Code',sortable:true,width:100,hidden:false},{field:'sName',title:'Name',sortable:true,width:200,hidden:false}];searchColumns=[]</script>"

ask "lookupName=nothing&isMulti=true"
check "unknown lookup writes nothing" lacks "<script>isEdit"

ask "lookupName=customer"
check "no isMulti shows the error" has '<script>$.messager.alert("错误","'

echo "$passed passed, $failed failed"
[ $failed = 0 ]
