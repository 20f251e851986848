# make: builds GetCanon.exe with the camera SDK stand-in beside it.
# make test: builds everything and runs the tests under Xvfb with a window manager.
# make run CARD=path/to/card: starts the program with that folder as the camera's memory card.
OUT := src/bin/Debug/net48
TESTOUT := tests/bin/Debug/net48
export MONO_IOMAP := all
export PATH := $(CURDIR)/stubs:$(PATH)

build:
	dotnet build src/GetCanon.csproj
	gcc -shared -fPIC -o $(OUT)/libCDSDK.so stubs/cdsdk.c -lpthread

test:
	dotnet build tests/GetCanon.Tests.csproj
	gcc -shared -fPIC -o $(TESTOUT)/libCDSDK.so stubs/cdsdk.c -lpthread
	XDG_CONFIG_HOME=$$(mktemp -d) xvfb-run -a -s "-screen 0 1024x768x24" sh -c 'openbox & dotnet test --no-build tests/GetCanon.Tests.csproj'

run: build
	cd $(OUT) && CDSDK_CAMERA="$(abspath $(CARD))" mono GetCanon.exe

.PHONY: build test run
