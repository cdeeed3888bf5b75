DLL = src/bin/Default.dll
DB = src/App_Data/Leads.db

all: $(DLL) $(DB)

$(DLL): src/codebehind/*.cs
	mkdir -p src/bin
	mcs -target:library -out:$@ -r:System.Web -r:System.Data -r:System.Configuration -r:System.Xml.Linq -r:Mono.Data.Sqlite $^

$(DB): src/App_Data/schema.sql
	rm -f $@
	sqlite3 $@ < $<

start: all
	fastcgi-mono-server4 /applications=/:$(CURDIR)/src /socket=tcp:127.0.0.1:9000 & pid=$$!; \
	trap 'kill $$pid' EXIT INT TERM; nginx -p $(CURDIR) -c nginx.conf -e stderr -g 'daemon off;'

test: all
	bash tests/run.sh

.PHONY: all start test
